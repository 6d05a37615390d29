using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SafeChat.DataAccess;
using SafeChat.DataAccess.Models;
using SafeChat.DataAccess.Repositories;

namespace SafeChat.Droid.DataAccess
{
    /// <summary>
    /// Chat users on the app database's shared connection, which the repository does not own.
    /// </summary>
    public class ChatUserRepository : IChatUserRepository
    {
        public async Task<bool> IsChatUserExistAsync(ChatUser chatUser)
        {
            return await AppDatabase.Connection.Table<ChatUser>().CountAsync(u => u.Id == chatUser.Id) > 0;
        }

        public Task InsertChatUserAsync(ChatUser chatUser)
        {
            return AppDatabase.Connection.InsertAsync(chatUser);
        }

        public Task InsertChatUsersAsync(List<ChatUser> chatUsers)
        {
            return AppDatabase.Connection.InsertAllAsync(chatUsers, "OR REPLACE", false);
        }

        public Task UpdateChatUserAsync(ChatUser chatUser)
        {
            return AppDatabase.Connection.UpdateAsync(chatUser);
        }

        public Task UpdateChatUsersAsync(List<ChatUser> chatUsers)
        {
            return AppDatabase.Connection.UpdateAllAsync(chatUsers, false);
        }

        public Task<ChatUser> GetChatUserAsync(string userId)
        {
            return AppDatabase.Connection.Table<ChatUser>().FirstOrDefaultAsync(u => u.Id == userId);
        }

        /// <summary>
        /// The group is a matter: its users are those linked to it by ChatMatterUser rows.
        /// </summary>
        public async Task<List<ChatUser>> GetChatUsersInGroupAsync(string groupId)
        {
            var links = await AppDatabase.Connection.Table<ChatMatterUser>().Where(m => m.MatterId == groupId).ToListAsync();
            var userIds = links.Select(m => m.UserId).ToList();
            return await AppDatabase.Connection.Table<ChatUser>().Where(u => userIds.Contains(u.Id)).ToListAsync();
        }

        public Task DeleteRecordsBeforeAsync(DateTime date)
        {
            return AppDatabase.Connection.Table<ChatUser>().DeleteAsync(u => u.LastModified < date);
        }

        public void Dispose()
        {
            // The connection belongs to AppDatabase and stays open for the other repositories.
        }
    }
}
