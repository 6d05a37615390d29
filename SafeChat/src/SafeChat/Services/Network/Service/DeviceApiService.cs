using System.Threading.Tasks;
using Newtonsoft.Json;
using SOLROTIA.Core.IoC;
using SafeChat.Services.Network.Core;

namespace SafeChat.Services.Network.Service
{
    public class DeviceApiService
    {
        private static DeviceApiService _current;
        public static DeviceApiService Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new DeviceApiService();
                }
                return _current;
            }
        }

        /// <summary>
        /// Opens the secure session: the session key generated beforehand travels RSA-encrypted in
        /// the metadata, and the reply, encrypted under it, carries the session id (SCID), its expiry
        /// and the device's IoT hub id and key, which are saved into the device info.
        /// </summary>
        public async Task<bool> RegisterDevice(IAuthenticationService authService, ICryptoService cryptoService, IUserSettingsService userSettingsService, IDeviceInfoService deviceInfoService, string errorSummary)
        {
            var client = DependencyManager.Resolve<SELNERIOHttpClient>();
            var deviceInfo = deviceInfoService.DeviceInfo ?? new DeviceInfo();
            var payload = JsonConvert.SerializeObject(new { deviceInfo.UDID, deviceInfo.UserAgent });

            // No device info service is passed, which makes this a session registration.
            var reply = await client.EncryptedPostAsync<string>("Device/Register", cryptoService, null, payload, new RegisterMetaData(), errorSummary);
            var registered = JsonConvert.DeserializeObject<DeviceInfo>(cryptoService.decryptPayload(reply));

            deviceInfo.SCID = registered.SCID;
            deviceInfo.SCIDExpiresOn = registered.SCIDExpiresOn;
            deviceInfo.IOTHubInfo = registered.IOTHubInfo;
            return deviceInfoService.Save(deviceInfo);
        }
    }
}
