/*
 * Declares disposable async storage for chat matter users: lookup by user or by matter, single and
 * batch insert and update, an existence check, and removal of records older than a date.
 */
using SafeChat.DataAccess.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SafeChat.DataAccess.Repositories
{
    public interface IChatMatterUserRepository : IDisposable
    {
        Task<ChatMatterUser> GetChatMatterUser(string userId);
        Task<List<ChatMatterUser>> GetChatMatterUsersInMatter(string matterId);
        Task InsertChatMatterUserAsync(ChatMatterUser matterUser);
        Task InsertChatMatterUserAsync(List<ChatMatterUser> matterUsers);
        /// <summary>
        /// Takes a whole record rather than an id.
        /// </summary>
        Task<bool> IsChatMatterUserExistAsync(ChatMatterUser chatMatterUser);       
        Task UpdateChatMatterUserAsync(ChatMatterUser matterUser);
        Task UpdateChatMatterUsersAsync(List<ChatMatterUser> matterUsers);
        Task DeleteRecordsBeforeAsync(DateTime date);
    }
}
