/*
 * Reads and updates the signed-in user's profile and moves profile pictures, all through the
 * shared SELNERIOHttpClient. The details calls are encrypted: each passes cryptoService and
 * deviceInfoService to the client and decrypts the string reply with cryptoService.decryptPayload
 * before deserializing it. The picture calls use the client's file upload and download methods,
 * and their replies are not decrypted here. GetUserImageUrl only builds a URL and sends nothing.
 * One instance is shared through Current.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SOLROTIA.Core.IoC;
using SafeChat.Services.Network.Core;

namespace SafeChat.Services.Network.Service
{
    /// <summary>
    /// The signed-in user's profile and the users' pictures.
    /// </summary>
    public class UserApiService
    {
        private static UserApiService _current;
        public static UserApiService Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new UserApiService();
                }
                return _current;
            }
        }

        public async Task<GetMyDetailsDTO> GetMyDetailsAsync(IAuthenticationService authService, ICryptoService cryptoService, IUserSettingsService userSettingsService, IDeviceInfoService deviceInfoService, string errorSummary)
        {
            var client = DependencyManager.Resolve<SELNERIOHttpClient>();
            var reply = await client.EncryptedGetAsync<string>("User/MyDetails", cryptoService, deviceInfoService, errorSummary);
            return JsonConvert.DeserializeObject<GetMyDetailsDTO>(cryptoService.decryptPayload(reply));
        }

        /// <summary>
        /// Sends only the fields of UpdateMyDetailsDTO.
        /// </summary>
        public async Task<bool> UpdateMyDetailsAsync(IAuthenticationService authService, ICryptoService cryptoService, IUserSettingsService userSettingsService, IDeviceInfoService deviceInfoService, UserViewModel user, string errorSummary)
        {
            // The view model is read field by field, so a null user throws before any request is
            // sent.
            var dto = new UpdateMyDetailsDTO()
            {
                UserId = user.UserId,
                FirstName = user.FirstName,
                LastName = user.LastName,
                MobileNumber = user.MobileNumber,
                EmailMeDocs = user.EmailMeDocs,
                EmailMeMilestones = user.EmailMeMilestones,
                TextMeDocs = user.TextMeDocs,
                TextMeMilestones = user.TextMeMilestones
            };
            var client = DependencyManager.Resolve<SELNERIOHttpClient>();
            // This uses the same route as the GET in GetMyDetailsAsync, but as a POST that carries
            // the DTO as JSON.
            var reply = await client.EncryptedPostAsync<string>("User/MyDetails", cryptoService, deviceInfoService, JsonConvert.SerializeObject(dto), new PostMetaData(), errorSummary);
            // The decrypted reply is a JSON boolean, so "true" gives true.
            return JsonConvert.DeserializeObject<bool>(cryptoService.decryptPayload(reply));
        }

        /// <summary>
        /// Full URL of a user's picture; the image loader adds the bearer token.
        /// </summary>
        public string GetUserImageUrl(IUserSettingsService userSettingsService, string userId)
        {
            // A null userId becomes an empty path segment, and the base URL is joined with no
            // separator added.
            return DependencyManager.Resolve<SELNERIOHttpClient>().GetAPIBaseURL(userSettingsService) + "User/ProfileImage/" + System.Uri.EscapeDataString(userId ?? "");
        }

        public async Task<bool> SetProfileImageAsync(IDeviceInfoService deviceInfoService, IAuthenticationService authService, IUserSettingsService userSettingsService, ICryptoService cryptoService, byte[] image, string errorSummary)
        {
            var client = DependencyManager.Resolve<SELNERIOHttpClient>();
            // The bytes are sent as a file named "profile.png" with no extra form fields, whatever
            // format the image is in.
            return await client.UploadFileAsync<bool>(deviceInfoService, "User/ProfileImage", image, "profile.png", new Dictionary<string, string>(), errorSummary);
        }

        /// <summary>
        /// Saves the user's picture at fileUri.
        /// </summary>
        public async Task<bool> GetProfileImageAsync(IAuthenticationService authService, IUserSettingsService userSettingsService, string userId, string fileUri, IFileIOService fileIOService, string errorSummary)
        {
            var client = DependencyManager.Resolve<SELNERIOHttpClient>();
            // The picture is written to fileUri through fileIOService, and the result is only the
            // response's IsSuccessful flag.
            var response = await client.DownloadFileAsync("User/ProfileImage/" + System.Uri.EscapeDataString(userId ?? ""), fileUri, fileIOService, errorSummary);
            return response.IsSuccessful;
        }
    }
}
