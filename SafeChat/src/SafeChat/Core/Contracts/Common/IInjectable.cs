/*
 * Object whose error handler is assigned through a settable property.
 */
namespace SafeChat.Core.Contracts.Common
{
    public interface IInjectable
    {
        IErrorHandler errorHandler { get; set; }
    }
}
