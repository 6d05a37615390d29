/*
 * Declares disposable async storage for chat messages: existence checks, single and batch writes,
 * status updates, deletion, lookups by message id, source id or matter, paged matter search and
 * attachment listing, pending messages and a new-message count.
 */
using SafeChat.DataAccess.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SafeChat.DataAccess.Repositories
{
    public interface IChatMessageRepository : IDisposable
    {
        /// <summary>
        /// The message id is nullable, so callers may check without one.
        /// </summary>
        Task<bool> IsMessageExistAsync(string messageSourceId, int? messageId);
        Task<bool> IsMessageExistAsync(ChatMessage message);
        Task InsertMessageAsync(ChatMessage message);
        Task InsertMessagesAsync(List<ChatMessage> messages);
        Task<int> UpdateMessageAsync(ChatMessage message);
        Task UpdateMessageStatusAsync(ChatMessage message);
        Task UpdateMessagesAsync(List<ChatMessage> messages);
        Task DeleteMessageAsync(ChatMessage message);

        Task<ChatMessage> GetMessageFromMessageIdAsync(int messageId);
        Task<ChatMessage> GetMessageFromSourceIdAsync(string sourceId);
        /// <summary>
        /// Takes both a page number and an offset; how the two combine is left to the
        /// implementation.
        /// </summary>
        Task<List<ChatMessage>> GetMessagesFromMatterIdAsync(string matterId, string searchText, int nextPage, int pageSize, int offset);
        Task<List<ChatMessage>> GetAttachmentsFromMatterIdAsync(string matterId, int nextPage, int pageSize, int offset);
        Task<List<ChatMessage>> GetPendingMessages();
        Task<int> GetNewMessageCountInMatterAsync(string matterId);
    }
}
