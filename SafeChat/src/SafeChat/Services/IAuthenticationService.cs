/*
 * Exposes the current authentication info and persists a replacement through Save.
 */
namespace SafeChat.Services
{
    public interface IAuthenticationService
    {
        AuthInfo AuthInfo { get; }

        void Save(AuthInfo info);

    }
}
