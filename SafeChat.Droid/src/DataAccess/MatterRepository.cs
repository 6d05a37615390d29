using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SafeChat.DataAccess;
using SafeChat.DataAccess.Models;
using SafeChat.DataAccess.Repositories;

namespace SafeChat.Droid.DataAccess
{
    /// <summary>
    /// Matters on the app database's shared connection, which the repository does not own.
    /// Batches (here and in the other repositories) run without a savepoint transaction, since the
    /// managers write from several threads at once on that one connection; a case or user that a concurrent
    /// sync inserted first is replaced rather than refused.
    /// </summary>
    public class MatterRepository : IMatterRepository
    {
        public async Task<bool> isMatterExistAsync(string matterId)
        {
            return await AppDatabase.Connection.Table<Matter>().CountAsync(m => m.Id == matterId) > 0;
        }

        public Task<bool> isMatterExistAsync(Matter matter)
        {
            return isMatterExistAsync(matter.Id);
        }

        public Task InsertMatterAsync(Matter matter)
        {
            return AppDatabase.Connection.InsertAsync(matter);
        }

        public Task InsertMattersAsync(List<Matter> matters)
        {
            return AppDatabase.Connection.InsertAllAsync(matters, "OR REPLACE", false);
        }

        public Task UpdateMatterAsync(Matter matter)
        {
            return AppDatabase.Connection.UpdateAsync(matter);
        }

        public Task UpdateMattersAsync(List<Matter> matters)
        {
            return AppDatabase.Connection.UpdateAllAsync(matters, false);
        }

        public Task<Matter> GetMatterFromMatterIdAsync(string matterId)
        {
            return AppDatabase.Connection.Table<Matter>().FirstOrDefaultAsync(m => m.Id == matterId);
        }

        /// <summary>
        /// Most recently active first.
        /// </summary>
        public Task<List<Matter>> GetAllMattersAsync()
        {
            return AppDatabase.Connection.Table<Matter>().OrderByDescending(m => m.LastUpdatedOnServer).ToListAsync();
        }

        public Task<int> GetMatterCountAsync()
        {
            return AppDatabase.Connection.Table<Matter>().CountAsync();
        }

        public Task DeleteRecordsBeforeAsync(DateTime date)
        {
            return AppDatabase.Connection.Table<Matter>().DeleteAsync(m => m.LastModified < date);
        }

        public void Dispose()
        {
            // The connection belongs to AppDatabase and stays open for the other repositories.
        }
    }
}
