/*
 * Single call that moves navigation to the setup view.
 */
namespace SafeChat.Auth
{
    public interface IAuthNavigationHandler
    {
        void MoveToSetupView();
    }
}
