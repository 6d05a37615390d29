using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SafeChat.DataAccess;
using SafeChat.DataAccess.Models;
using SafeChat.DataAccess.Repositories;

namespace SafeChat.Droid.DataAccess
{
    /// <summary>
    /// Matter participants on the app database's shared connection, which the repository does not
    /// own.
    /// </summary>
    public class ChatMatterUserRepository : IChatMatterUserRepository
    {
        public Task<ChatMatterUser> GetChatMatterUser(string userId)
        {
            return AppDatabase.Connection.Table<ChatMatterUser>().FirstOrDefaultAsync(m => m.UserId == userId);
        }

        public Task<List<ChatMatterUser>> GetChatMatterUsersInMatter(string matterId)
        {
            return AppDatabase.Connection.Table<ChatMatterUser>().Where(m => m.MatterId == matterId).ToListAsync();
        }

        public Task InsertChatMatterUserAsync(ChatMatterUser matterUser)
        {
            return AppDatabase.Connection.InsertAsync(matterUser);
        }

        public Task InsertChatMatterUserAsync(List<ChatMatterUser> matterUsers)
        {
            return AppDatabase.Connection.InsertAllAsync(matterUsers, false);
        }

        /// <summary>
        /// The same user in the same matter counts as the same participant.
        /// </summary>
        public async Task<bool> IsChatMatterUserExistAsync(ChatMatterUser chatMatterUser)
        {
            return await AppDatabase.Connection.Table<ChatMatterUser>()
                .CountAsync(m => m.MatterId == chatMatterUser.MatterId && m.UserId == chatMatterUser.UserId) > 0;
        }

        public Task UpdateChatMatterUserAsync(ChatMatterUser matterUser)
        {
            return AppDatabase.Connection.UpdateAsync(matterUser);
        }

        public Task UpdateChatMatterUsersAsync(List<ChatMatterUser> matterUsers)
        {
            return AppDatabase.Connection.UpdateAllAsync(matterUsers, false);
        }

        public Task DeleteRecordsBeforeAsync(DateTime date)
        {
            return AppDatabase.Connection.Table<ChatMatterUser>().DeleteAsync(m => m.LastModified < date);
        }

        public void Dispose()
        {
            // The connection belongs to AppDatabase and stays open for the other repositories.
        }
    }
}
