/*
 * Declares disposable async storage for matters: existence checks, single and batch insert and
 * update, lookup by id, listing, counting and removal of records older than a date.
 */
using SafeChat.DataAccess.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SafeChat.DataAccess.Repositories
{
    public interface IMatterRepository : IDisposable
    {
        /// <summary>
        /// One overload checks by id alone, the other by a whole Matter.
        /// </summary>
        Task<bool> isMatterExistAsync(string matterId);
        Task<bool> isMatterExistAsync(Matter matter);
        Task InsertMatterAsync(Matter matter);
        Task InsertMattersAsync(List<Matter> matters);
        Task UpdateMatterAsync(Matter matter);
        Task UpdateMattersAsync(List<Matter> matters);
        Task<Matter> GetMatterFromMatterIdAsync(string matterId);
        Task<List<Matter>> GetAllMattersAsync();
        Task<int> GetMatterCountAsync();
        Task DeleteRecordsBeforeAsync(DateTime date);
    }
}
