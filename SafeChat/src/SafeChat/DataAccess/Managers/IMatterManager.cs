/*
 * Asynchronous access to matters: the whole list, a page-sized sync that takes an error summary,
 * one matter by id, and the count.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SafeChat.DataAccess.Models;

namespace SafeChat.DataAccess.Managers
{
    public interface IMatterManager
    {
        Task<List<Matter>> LoadMatters();
        Task<List<Matter>> SyncRecentMattersAsync(int pageSize, string errorSummary);
        Task<Matter> GetMatterAsync(string matterId);
        Task<int> GetMatterCountAsync();
    }
}
