/*
 * API error with log id, status, summary, details and a priority that starts at Meduim;
 * ErrorHandler shows LogId, Summary and Details.
 */
using System;

namespace SafeChat.Core.Exceptions
{
    public class ApiException : Exception
    {
        public enum ExceptionStatusCode
        {
            Offline = -8000,
            RequestTimedOut = -9000
        }

        public string LogId { get; set; }

        public int StatusCode { get; set; }

        public string Summary { get; set; }

        public string Details { get; set; }

        public ApiExceptionPriority Priority = ApiExceptionPriority.Meduim;

        public ApiException()
        {
            
        }
    }

    public enum ApiExceptionPriority  
    {
        High,
        Meduim,
        Low,
        Suppress
    }
}
