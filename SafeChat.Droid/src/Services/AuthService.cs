/*
 * Stores the signed-in user's AuthInfo as JSON in a private shared-preferences file and keeps a
 * lazily loaded copy in memory; Save writes both, and Delete empties both. Current lazily creates
 * one shared instance.
 */
using Android.App;
using Android.Content;
using Newtonsoft.Json;
using SafeChat.Services;

namespace SafeChat.Droid.Services
{
    /// <summary>
    /// Keeps the signed-in user's token details in shared preferences, so a restart stays signed in.
    /// </summary>
    public class AuthService : IAuthenticationService
    {
        static AuthService _current;
        public static AuthService Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new AuthService();
                }

                return _current;
            }
        }

        const string PreferencesName = "SafeChat_Auth";
        const string AuthInfoKey = "AuthInfo";

        private AuthInfo authInfo;

        /// <summary>
        /// Null until a token has been saved.
        /// </summary>
        public AuthInfo AuthInfo
        {
            get
            {
                // Storage is read only while nothing is cached. A missing key leaves the field
                // null, so the next get tries the preferences again.
                if (authInfo == null)
                {
                    var json = Preferences.GetString(AuthInfoKey, null);
                    if (json != null)
                    {
                        authInfo = JsonConvert.DeserializeObject<AuthInfo>(json);
                    }
                }
                return authInfo;
            }
        }

        public void Save(AuthInfo info)
        {
            authInfo = info;
            var editor = Preferences.Edit();
            editor.PutString(AuthInfoKey, JsonConvert.SerializeObject(info));
            // Commit writes synchronously, so the token is on disk by the time Save returns.
            editor.Commit();
        }

        public void Delete()
        {
            authInfo = null;
            var editor = Preferences.Edit();
            // Clear removes every key in this preferences file, not only AuthInfoKey.
            editor.Clear();
            editor.Commit();
        }

        ISharedPreferences Preferences
        {
            get { return Application.Context.GetSharedPreferences(PreferencesName, FileCreationMode.Private); }
        }
    }
}
