using System.Collections.Generic;
using System.Threading.Tasks;
using SafeChat.DataAccess;
using SafeChat.DataAccess.Models;
using SafeChat.DataAccess.Repositories;

namespace SafeChat.Droid.DataAccess
{
    /// <summary>
    /// Chat messages on the app database's shared connection, which the repository does not own.
    /// </summary>
    public class ChatMessageRepository : IChatMessageRepository
    {
        /// <summary>
        /// A stored message matches on its source id, or on the server id when one is given.
        /// </summary>
        public async Task<bool> IsMessageExistAsync(string messageSourceId, int? messageId)
        {
            return await FindAsync(messageSourceId, messageId) != null;
        }

        public Task<bool> IsMessageExistAsync(ChatMessage message)
        {
            return IsMessageExistAsync(message.SourceMessageId, message.MessageId);
        }

        public Task InsertMessageAsync(ChatMessage message)
        {
            return AppDatabase.Connection.InsertAsync(message);
        }

        public Task InsertMessagesAsync(List<ChatMessage> messages)
        {
            return AppDatabase.Connection.InsertAllAsync(messages, false);
        }

        public Task<int> UpdateMessageAsync(ChatMessage message)
        {
            return AppDatabase.Connection.UpdateAsync(message);
        }

        /// <summary>
        /// Copies what the server may have changed (its id, viewed date, document version and
        /// status, milestone flag) onto the stored copy; local state such as NewMessage, pending
        /// flags and downloaded paths stays.
        /// </summary>
        public async Task UpdateMessageStatusAsync(ChatMessage message)
        {
            var stored = await FindAsync(message.SourceMessageId, message.MessageId);
            if (stored == null)
            {
                return;
            }

            stored.MessageId = message.MessageId;
            stored.DateViewed = message.DateViewed;
            stored.DocVersionId = message.DocVersionId;
            stored.DocVersion = message.DocVersion;
            stored.DocumentLastAccessed = message.DocumentLastAccessed;
            stored.DocumentStatus = message.DocumentStatus;
            stored.IsMilestone = message.IsMilestone;
            await AppDatabase.Connection.UpdateAsync(stored);
        }

        public Task UpdateMessagesAsync(List<ChatMessage> messages)
        {
            return AppDatabase.Connection.UpdateAllAsync(messages, false);
        }

        public Task DeleteMessageAsync(ChatMessage message)
        {
            return AppDatabase.Connection.DeleteAsync(message);
        }

        public Task<ChatMessage> GetMessageFromMessageIdAsync(int messageId)
        {
            return AppDatabase.Connection.Table<ChatMessage>().FirstOrDefaultAsync(m => m.MessageId == messageId);
        }

        public Task<ChatMessage> GetMessageFromSourceIdAsync(string sourceId)
        {
            return AppDatabase.Connection.Table<ChatMessage>().FirstOrDefaultAsync(m => m.SourceMessageId == sourceId);
        }

        /// <summary>
        /// Newest first: page 1 holds the latest pageSize messages, and offset skips that many more
        /// (messages already shown beyond the last full page).
        /// </summary>
        public Task<List<ChatMessage>> GetMessagesFromMatterIdAsync(string matterId, string searchText, int nextPage, int pageSize, int offset)
        {
            var query = AppDatabase.Connection.Table<ChatMessage>().Where(m => m.MatterId == matterId);
            if (!string.IsNullOrEmpty(searchText))
            {
                query = query.Where(m => m.Text.Contains(searchText));
            }
            return query.OrderByDescending(m => m.DatePosted).Skip((nextPage - 1) * pageSize + offset).Take(pageSize).ToListAsync();
        }

        public Task<List<ChatMessage>> GetAttachmentsFromMatterIdAsync(string matterId, int nextPage, int pageSize, int offset)
        {
            return AppDatabase.Connection.Table<ChatMessage>().Where(m => m.MatterId == matterId && m.DocumentName != null)
                .OrderByDescending(m => m.DatePosted).Skip((nextPage - 1) * pageSize + offset).Take(pageSize).ToListAsync();
        }

        public Task<List<ChatMessage>> GetPendingMessages()
        {
            return AppDatabase.Connection.Table<ChatMessage>().Where(m => m.MessagePending).OrderBy(m => m.DatePosted).ToListAsync();
        }

        public Task<int> GetNewMessageCountInMatterAsync(string matterId)
        {
            return AppDatabase.Connection.Table<ChatMessage>().CountAsync(m => m.MatterId == matterId && m.NewMessage);
        }

        async Task<ChatMessage> FindAsync(string sourceId, int? messageId)
        {
            var bySource = await AppDatabase.Connection.Table<ChatMessage>().FirstOrDefaultAsync(m => m.SourceMessageId == sourceId);
            if (bySource != null || messageId == null)
            {
                return bySource;
            }
            return await AppDatabase.Connection.Table<ChatMessage>().FirstOrDefaultAsync(m => m.MessageId == messageId);
        }

        public void Dispose()
        {
            // The connection belongs to AppDatabase and stays open for the other repositories.
        }
    }
}
