/*
 * Fetches one page of cases. The shared SELNERIOHttpClient sends an encrypted GET, the string
 * reply is decrypted with cryptoService.decryptPayload, and the JSON becomes a list of CaseDTO.
 * One instance is shared through Current.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SOLROTIA.Core.IoC;
using SafeChat.Services.Network.Core;

namespace SafeChat.Services.Network.Service
{
    public class MatterApiService
    {
        private static MatterApiService _current;
        public static MatterApiService Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new MatterApiService();
                }
                return _current;
            }
        }

        /// <summary>
        /// One page (from 1) of the signed-in client's cases, most recently updated first.
        /// </summary>
        public async Task<List<CaseDTO>> GetCases(int page, int pageSize, IAuthenticationService authService, ICryptoService cryptoService, IUserSettingsService userSettingsService, IDeviceInfoService deviceInfoService, string errorSummary)
        {
            var client = DependencyManager.Resolve<SELNERIOHttpClient>();
            // Both numbers go into the query as they are, with no range check; page 2 and pageSize
            // 20 give "Case/List?page=2&pageSize=20".
            var reply = await client.EncryptedGetAsync<string>("Case/List?page=" + page + "&pageSize=" + pageSize, cryptoService, deviceInfoService, errorSummary);
            return JsonConvert.DeserializeObject<List<CaseDTO>>(cryptoService.decryptPayload(reply));
        }
    }
}
