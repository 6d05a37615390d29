/*
 * Keeps the locally stored matters (cases) in step with the server and converts server case and
 * user DTOs into local models; DataSyncManager reuses MatterDTOToModel through the shared Current
 * instance. SyncRecentMattersAsync fetches the first page of cases through MatterApiService. It
 * inserts or updates the matters and their case handlers, stamps them all with one UTC time, asks
 * the repository to delete records older than that time, and then returns every stored matter.
 * Initialize must supply the services before a sync. Each read opens its own repository and
 * disposes it before returning.
 */
using SOLROTIA.Core.IoC;
using SafeChat.DataAccess.Models;
using SafeChat.DataAccess.Repositories;
using SafeChat.Services;
using SafeChat.Services.Network.Service;
using SafeChat.Services.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SafeChat.DataAccess.Managers
{
    /// <summary>
    /// Dispose does nothing, because repositories are opened and disposed inside each call.
    /// </summary>
    public class MatterManager : IMatterManager, IDisposable
    {
        private static MatterManager _current;
        public static MatterManager Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new MatterManager();
                }

                return _current;
            }
        }

        private IAuthenticationService authenticationService { get; set; }
        private ICryptoService cryptoService { get; set; }
        private IUserSettingsService userSettingsService { get; set; }
        private IDeviceInfoService deviceInfoService { get; set; }

        public void Initialize(IAuthenticationService authenticationService, ICryptoService cryptoService, IUserSettingsService userSettingsService,
             IDeviceInfoService deviceInfoService)
        {
            this.authenticationService = authenticationService;
            this.cryptoService = cryptoService;
            this.userSettingsService = userSettingsService;
            this.deviceInfoService = deviceInfoService;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Returns every stored matter by blocking on the repository's result inside the using
        /// block.
        /// </summary>
        public async Task<List<Matter>> LoadMatters()
        {
            using (var matterRepository = DependencyManager.Resolve<IMatterRepository>())
            {
                return matterRepository.GetAllMattersAsync().Result;
            }
        }

        /// <summary>
        /// Only page 1, holding pageSize cases, is fetched, so stored matters that are not on that
        /// page are not restamped before the cleanup runs.
        /// </summary>
        public async Task<List<Matter>> SyncRecentMattersAsync(int pageSize, string errorSummary)
        {
            using (var matterRepository = DependencyManager.Resolve<IMatterRepository>())
            {
                await FetchMattersAsync(pageSize, errorSummary);
             
                return matterRepository.GetAllMattersAsync().Result;
            }
        }

        public async Task<Matter> GetMatterAsync(string matterId)
        {
            using (var matterRepository = DependencyManager.Resolve<IMatterRepository>())
            {
                return matterRepository.GetMatterFromMatterIdAsync(matterId).Result;
            }
        }

        public async Task<int> GetMatterCountAsync()
        {
            using (var matterRepository = DependencyManager.Resolve<IMatterRepository>())
            {
                return matterRepository.GetMatterCountAsync().Result;
            }
        }

        private async Task FetchMattersAsync(int pageSize, string errorSummary)
        {
            var recentCaseDTOS = await MatterApiService.Current.GetCases(1, pageSize, authenticationService, cryptoService, userSettingsService, deviceInfoService, errorSummary);

            using (var matterRepository = DependencyManager.Resolve<IMatterRepository>())
            {
                using (var chatUserRepository = DependencyManager.Resolve<IChatUserRepository>())
                {
                    using (var chatMatterUserRepository = DependencyManager.Resolve<IChatMatterUserRepository>())
                    {
                        // One timestamp is used for the whole batch. Every matter and case handler
                        // written here carries it, and DeleteRecordsBeforeAsync uses it as the
                        // cut-off, so stored matters missing from this response keep an older
                        // LastModified.
                        var modifiedDate = DateTime.UtcNow;

                        var mattersToInsert = new List<Matter>();

                        var mattersToUpdate = new List<Matter>();

                        var usersToInsert = new List<ChatUser>();

                        var usersToUpdate = new List<ChatUser>();

                        var matterUsersToInsert = new List<ChatMatterUser>();

                        var matterUsersToUpdate = new List<ChatMatterUser>();

                        foreach (var matterDTO in recentCaseDTOS)
                        {
							var matter = MatterDTOToModel(matterDTO);
                            matter.LastModified = modifiedDate;

                            // An existing matter is replaced by the newly mapped model, except
                            // that LastUpdatedOnServer may be kept from the stored row.
                            var existingMatter = await matterRepository.GetMatterFromMatterIdAsync(matter.Id);
                            if (existingMatter != null)
                            {

								var lastUpdatedOnServer = existingMatter.LastUpdatedOnServer;
								var recentLastUpdatedOnServer = matter.LastUpdatedOnServer;
								// The later server timestamp is kept. If the stored value is 12:00
								// and the fetched one is 11:00, 12:00 is written. If either value
								// is null, the fetched value is used.
								if (lastUpdatedOnServer != null && recentLastUpdatedOnServer != null && lastUpdatedOnServer > recentLastUpdatedOnServer)
								{
									matter.LastUpdatedOnServer = existingMatter.LastUpdatedOnServer;
								}

                                mattersToUpdate.Add(matter);
                            }
                            else
                            {
                                // Stops a new id that appears twice in one response from being
                                // inserted twice; ids are compared after trimming.
                                if (!mattersToInsert.Any(item => string.Equals(item.Id.Trim(), matter.Id.Trim())))
                                {
                                    mattersToInsert.Add(matter);
                                }
                            }
                          
                            if (matterDTO.CaseHandler != null)
                            {
                                var caseHandler = ChatUserDTOToModel(matterDTO.CaseHandler);
                                caseHandler.LastModified = modifiedDate;

                                // Case handlers get the same split into inserts and updates, and
                                // new users are deduplicated by trimmed id. An existing handler
                                // shared by several matters is added to the update list once for
                                // each matter.
                                if (await chatUserRepository.IsChatUserExistAsync(caseHandler))
                                {
                                    usersToUpdate.Add(caseHandler);
                                }
                                else
                                {
                                    if (!usersToInsert.Any(item => string.Equals(item.Id.Trim(), caseHandler.Id.Trim())))
                                    {
                                        usersToInsert.Add(caseHandler);
                                    }
                                }
                            }
                        }

                        // Writes start only after the whole response has been sorted, with matters
                        // first, then matter users, then users, and the deletion last.
                        await matterRepository.InsertMattersAsync(mattersToInsert);
                        await matterRepository.UpdateMattersAsync(mattersToUpdate);
                        await chatMatterUserRepository.InsertChatMatterUserAsync(matterUsersToInsert);
                        await chatMatterUserRepository.UpdateChatMatterUsersAsync(matterUsersToUpdate);
                        await chatUserRepository.InsertChatUsersAsync(usersToInsert);
                        await chatUserRepository.UpdateChatUsersAsync(usersToUpdate);

                        //Delete old records
                        await matterRepository.DeleteRecordsBeforeAsync(modifiedDate);
                    }
                }
            }
        }

        /// <summary>
        /// Trims the id and both names; the email address and user name are copied as they are.
        /// </summary>
        public ChatUser ChatUserDTOToModel(ChatUserDTO dto)
        {
            return new ChatUser()
            {
                Id = dto.Id?.Trim(),
                FirstName = dto.FirstName?.Trim(),
                LastName = dto.LastName?.Trim(),
                IsProPicAvailable = dto.IsProPicAvailable,
                EmailAddress = dto.EmailAddress,
                UserName = dto.UserName,
            };
        }

		/// <summary>
		/// Strings are trimmed, date strings are parsed as UTC, and the case handler is reduced to
		/// its trimmed id. LastModified is left unset, so each caller stamps it before writing.
		/// </summary>
		public Matter MatterDTOToModel(CaseDTO dto)
		{
			return new Matter()
			{
				Id = dto.Id?.Trim(),
				MatterName = dto.MatterName?.Trim(),
				MatterRef = dto.MatterRef?.Trim(),
                Created = (dto.CreatedOn?.Trim().ToUTCDateTimeFromUTCString()),
				LastUpdatedOnServer = (dto.LastUpdated?.Trim().ToUTCDateTimeFromUTCString()),
				CaseHandlerId = dto.CaseHandler?.Id?.Trim(),
				AppId = dto.AppId?.Trim(),
                FileId = dto.FileId?.Trim(),
                BranchId = dto.BranchId,
                Client = dto.Client?.Trim(),
                MatterDetails = dto.MatterDetail?.Trim(),
				NextStep = dto.NextStep?.Trim(),
                ReviewDate = (dto.ReviewDate?.Trim().ToUTCDateTimeFromUTCString()),
				SolsRef = dto.SolsRef
			};
		}
    }
}
