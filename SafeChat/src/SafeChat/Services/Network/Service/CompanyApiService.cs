using System.Threading.Tasks;
using SOLROTIA.Core.IoC;
using SafeChat.Services.Network.Core;

namespace SafeChat.Services.Network.Service
{
    /// <summary>
    /// Company (tenant) calls; both are plain, since they may run before the device has a session.
    /// </summary>
    public class CompanyApiService
    {
        private static CompanyApiService _current;
        public static CompanyApiService Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new CompanyApiService();
                }
                return _current;
            }
        }

        /// <summary>
        /// True when the server knows the company identifier; the request goes to the tenant in the
        /// user settings.
        /// </summary>
        public async Task<bool> ValidateDbPointerAsync(IAuthenticationService authService, IUserSettingsService userSettingsService, string tenantId, string errorSummary)
        {
            var client = DependencyManager.Resolve<SELNERIOHttpClient>();
            return await client.GetAsync<bool>("Company/ValidateDbPointer?dbPointer=" + System.Uri.EscapeDataString(tenantId), errorSummary);
        }

        public async Task<CompanyDetailsDTO> GetCompanyDetailsAsync(IAuthenticationService authService, IUserSettingsService userSettingsService, string errorSummary)
        {
            var client = DependencyManager.Resolve<SELNERIOHttpClient>();
            return await client.GetAsync<CompanyDetailsDTO>("Company/Details", errorSummary);
        }
    }
}
