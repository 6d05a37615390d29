using System.Threading.Tasks;
using SafeChat.Core.Contracts.Platforms;
using SafeChat.Core.DTO;
using SafeChat.Services;

namespace SafeChat.Tests.Core
{
    // Stand for what the Android app hands the core: its SharedPreferences-backed services and its alert view.
    class SettingsDouble : IUserSettingsService
    {
        public UserSettings UserSettings { get; set; } = new UserSettings();
        public UserProfile UserProfile { get; set; }
        public void Save(UserSettings userSettings) => UserSettings = userSettings;
        public void Save(UserProfile userProfile) => UserProfile = userProfile;
        /// <summary>
        /// This always reports signed out, whatever the passed services hold.
        /// </summary>
        public bool isLoggedIn(IDeviceInfoService deviceInfo, IAuthenticationService authService, ICryptoService cryptoService) => false;
    }

    class AuthDouble : IAuthenticationService
    {
        public AuthInfo AuthInfo { get; private set; }
        public void Save(AuthInfo info) => AuthInfo = info;
    }

    class ErrorViewDouble : IErrorView
    {
        public TaskCompletionSource<ErrorViewModel> Shown = new TaskCompletionSource<ErrorViewModel>();
        /// <summary>
        /// Shown completes before Ok is set, so a test awaiting Shown sees the model as soon as the
        /// view is asked. TrySetResult keeps the first model if the view is asked again.
        /// </summary>
        public Task<ErrorViewAction> showError(ErrorViewModel errorVM, TaskCompletionSource<ErrorViewAction> tcs)
        {
            Shown.TrySetResult(errorVM);
            tcs.TrySetResult(ErrorViewAction.Ok);
            return tcs.Task;
        }
    }
}
