/*
 * Async reads of a matter's chat messages, page by page with optional search text, plus a count of
 * its new messages.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SafeChat.Core.DTO;
using SafeChat.DataAccess;
using SafeChat.DataAccess.Models;

namespace SafeChat.DataAccess.Managers
{
    public interface IChatMessageManager
    {
        Task<List<ChatMessage>> LoadMessagesFromMatterIdAsync(string matterId, string searchText, int nextPage, int pageSize, int offset, string errorSummary);
        Task<int> GetNewMessageCountInMatterAsync(string matterId);
    }
}
