/*
 * Wraps three chat endpoints of the server API. Each call resolves SELNERIOHttpClient from
 * DependencyManager, so the container must be set first. It then sends the request through the
 * client's encrypted GET or POST along with the crypto and device services. Finally, it decrypts
 * the Base64 reply with the session AES key and IV and maps the JSON to DTOs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SOLROTIA.Core.IoC;
using SafeChat.Services.Network.Core;

namespace SafeChat.Services.Network.Service
{
    public class ChatMessageApiService
    {
        private static ChatMessageApiService _current;
        public static ChatMessageApiService Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new ChatMessageApiService();
                }
                return _current;
            }
        }

        /// <summary>
        /// One page (from 1) of a case's messages, newest first, optionally only those whose text
        /// contains searchText.
        /// </summary>
        public async Task<List<ChatMessageDTO>> GetChatMessagesByMatterAsync(IAuthenticationService authService, ICryptoService cryptoService, IUserSettingsService userSettingsService, IDeviceInfoService deviceInfoService,
            string errorSummary, string matterId, string searchText, int nextPage, int pageSize)
        {
            var client = DependencyManager.Resolve<SELNERIOHttpClient>();
            // A null matterId or searchText becomes an empty query value, and both are escaped:
            // for example, matterId "a b" is sent as a%20b. For page 2 of size 20, the path ends
            // in &page=2&pageSize=20.
            var path = "ChatMessage/ByMatter?matterId=" + Uri.EscapeDataString(matterId ?? "") + "&searchText=" + Uri.EscapeDataString(searchText ?? "") + "&page=" + nextPage + "&pageSize=" + pageSize;
            var reply = await client.EncryptedGetAsync<string>(path, cryptoService, deviceInfoService, errorSummary);
            // The reply string is ciphertext. decryptPayload needs the session AES key and IV to
            // be present, and Convert.FromBase64String throws on a reply that is not Base64.
            return JsonConvert.DeserializeObject<List<ChatMessageDTO>>(cryptoService.decryptPayload(reply));
        }

        /// <summary>
        /// One page (from 1) of the cases with messages posted or changed after lastSyncTime (a UTC
        /// string), each with those messages.
        /// </summary>
        public async Task<RecentDataDTO> GetRecentMessageCasesAsync(IAuthenticationService authService, ICryptoService cryptoService, IUserSettingsService userSettingsService, IDeviceInfoService deviceInfoService,
            string lastSyncTime, int nextPage, int pageSize, string errorSummary)
        {
            var client = DependencyManager.Resolve<SELNERIOHttpClient>();
            // Colons and any plus sign in the time string are escaped (%3A, %2B), so the server
            // reads them as written; a null sends an empty lastSyncTime.
            var path = "ChatMessage/Recent?lastSyncTime=" + Uri.EscapeDataString(lastSyncTime ?? "") + "&page=" + nextPage + "&pageSize=" + pageSize;
            var reply = await client.EncryptedGetAsync<string>(path, cryptoService, deviceInfoService, errorSummary);
            return JsonConvert.DeserializeObject<RecentDataDTO>(cryptoService.decryptPayload(reply));
        }

        /// <summary>
        /// Posts a message (with the document version it carries, if any) to the case handler and
        /// returns it as the server stored it.
        /// </summary>
        public async Task<ChatMessageDTO> SendMessage(IAuthenticationService authService, ICryptoService cryptoService, IUserSettingsService userSettingsService, IDeviceInfoService deviceInfoService,
            string sourceMessageId, string matterId, string text, string docVersionId, string toUserId, string errorSummary)
        {
            // The property names of the anonymous type become the JSON keys; a null docVersionId
            // is still written, with the value null.
            var payload = JsonConvert.SerializeObject(new
            {
                SourceMessageId = sourceMessageId,
                MatterId = matterId,
                Text = text,
                DocVersionId = docVersionId,
                ToUserId = toUserId
            });
            var client = DependencyManager.Resolve<SELNERIOHttpClient>();
            // The plain JSON goes to EncryptedPostAsync together with the crypto and device
            // services and an empty PostMetaData; the reply is handled like the GET replies above.
            var reply = await client.EncryptedPostAsync<string>("ChatMessage/Send", cryptoService, deviceInfoService, payload, new PostMetaData(), errorSummary);
            return JsonConvert.DeserializeObject<ChatMessageDTO>(cryptoService.decryptPayload(reply));
        }
    }
}
