/*
 * Caches and persists two JSON objects, the settings and the profile, under separate keys of one
 * private preferences file. When nothing is stored, each getter falls back to a new empty object,
 * and that fallback lives only in memory until the matching Save. isLoggedIn reads the stored
 * state of the device, auth and crypto services to decide whether a session is complete.
 */
using Android.App;
using Android.Content;
using Newtonsoft.Json;
using SafeChat.Services;

namespace SafeChat.Droid.Services
{
    /// <summary>
    /// Keeps the user's settings (tenant, environment, passcode, mobile data) and profile in shared
    /// preferences. Both read as empty objects until saved, since callers read their fields directly.
    /// </summary>
    public class UserSettingsService : IUserSettingsService
    {
        static UserSettingsService _current;
        public static UserSettingsService Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new UserSettingsService();
                }

                return _current;
            }
        }

        const string PreferencesName = "SafeChat_UserSettings";
        const string UserSettingsKey = "UserSettings";
        const string UserProfileKey = "UserProfile";

        private UserSettings userSettings;
        private UserProfile userProfile;

        public UserSettings UserSettings
        {
            get
            {
                if (userSettings == null)
                {
                    userSettings = Load<UserSettings>(UserSettingsKey) ?? new UserSettings();
                }
                return userSettings;
            }
        }

        public UserProfile UserProfile
        {
            get
            {
                if (userProfile == null)
                {
                    userProfile = Load<UserProfile>(UserProfileKey) ?? new UserProfile();
                }
                return userProfile;
            }
        }

        public void Save(UserSettings userSettings)
        {
            this.userSettings = userSettings;
            Store(UserSettingsKey, userSettings);
        }

        public void Save(UserProfile userProfile)
        {
            this.userProfile = userProfile;
            Store(UserProfileKey, userProfile);
        }

        /// <summary>
        /// Signed in once the device is registered (SCID and IoT hub details), a token is held and
        /// the session keys are stored.
        /// </summary>
        public bool isLoggedIn(IDeviceInfoService deviceInfo, IAuthenticationService authService, ICryptoService cryptoService)
        {
            // The && chain stops at the first failed check, so later services are not touched.
            // Each property read may load that service's preferences. With DeviceInfoService, an
            // unregistered install still yields a DeviceInfo, and it fails here on the empty SCID.
            return deviceInfo.DeviceInfo != null && !string.IsNullOrEmpty(deviceInfo.DeviceInfo.SCID) && deviceInfo.DeviceInfo.IOTHubInfo != null
                && authService.AuthInfo != null && !string.IsNullOrEmpty(authService.AuthInfo.AccessToken)
                && cryptoService.AESKey != null && cryptoService.AESIV != null;
        }

        public void Delete()
        {
            // Nulling the caches makes the next get reload, and after Clear that returns new empty
            // objects.
            userSettings = null;
            userProfile = null;
            var editor = Preferences.Edit();
            editor.Clear();
            editor.Commit();
        }

        T Load<T>(string key) where T : class
        {
            var json = Preferences.GetString(key, null);
            // A missing key gives null, which the getters replace with an empty object; stored
            // JSON that deserializes to null is handled the same way.
            return json == null ? null : JsonConvert.DeserializeObject<T>(json);
        }

        void Store(string key, object value)
        {
            var editor = Preferences.Edit();
            // Each Save rewrites only its own key; the other object stays as stored.
            editor.PutString(key, JsonConvert.SerializeObject(value));
            editor.Commit();
        }

        ISharedPreferences Preferences
        {
            get { return Application.Context.GetSharedPreferences(PreferencesName, FileCreationMode.Private); }
        }
    }
}
