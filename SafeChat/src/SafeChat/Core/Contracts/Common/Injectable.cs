/*
 * Extension that sets an IInjectable's errorHandler to the IErrorHandler resolved from
 * DependencyManager; call it before the object reports errors.
 */
using SafeChat.Core.Contracts.Common;
using SOLROTIA.Core.IoC;
using SOLROTIA.Core.Contracts.Logging;
using SafeChat.Services;
using SafeChat.DataAccess;
using SafeChat.Core.Configurations;

namespace SafeChat.Core.Contracts.Common
{
    public static class Injectable
    {
        public static void Inject(this IInjectable injectable)
        {
            injectable.errorHandler = DependencyManager.Resolve<IErrorHandler>();
        }
    }
}
