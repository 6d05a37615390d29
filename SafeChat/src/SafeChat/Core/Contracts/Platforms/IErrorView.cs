/*
 * User answers and the view that shows an error and returns one.
 */
using System.Threading.Tasks;
using SafeChat.Core.DTO;

namespace SafeChat.Core.Contracts.Platforms
{
    public enum ErrorViewAction { Ok, Report, Cancel, Retry }

    public interface IErrorView
    {
        Task<ErrorViewAction> showError(ErrorViewModel errorVM, TaskCompletionSource<ErrorViewAction> tcs);
    }
}
