/*
 * Declares disposable async storage for chat users: an existence check, single and batch insert
 * and update, lookup by user id or group id, and removal of records older than a date.
 */
using SafeChat.DataAccess.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SafeChat.DataAccess.Repositories
{
    public interface IChatUserRepository : IDisposable
    {
        Task<bool> IsChatUserExistAsync(ChatUser chatUser);
        Task InsertChatUserAsync(ChatUser chatUser);
        Task InsertChatUsersAsync(List<ChatUser> chatUsers);
        Task UpdateChatUserAsync(ChatUser chatUser);
        Task UpdateChatUsersAsync(List<ChatUser> chatUsers);
        Task<ChatUser> GetChatUserAsync(string userId);
        Task<List<ChatUser>> GetChatUsersInGroupAsync(string groupId);
        Task DeleteRecordsBeforeAsync(DateTime date);
    }
}
