/*
 * Error data passed by ErrorHandler to the error view and the reporting view.
 */
using Newtonsoft.Json;

namespace SafeChat.Core.DTO
{
    public class ErrorViewModel
    {
        public string ErrorCode { get; set; }
        public string Summary { get; set; }
        public string Details { get; set; }
        public bool IsBackground { get; set; }
    }
}
