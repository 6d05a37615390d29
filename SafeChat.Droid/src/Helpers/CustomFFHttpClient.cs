/*
 * HTTP handler that adds a bearer token from the current auth session and a native access-type
 * header to every outgoing request before sending it on.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using SafeChat.Droid.Services;

namespace SafeChat.Droid.Helpers
{
    public class CustomFFHttpClient : HttpClientHandler
    {
        public CustomFFHttpClient():base()
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The token is read on each call, so a refreshed token applies to the next request
            // without rebuilding the handler.
            request.Headers.Add("Authorization", "Bearer " + AuthService.Current.AuthInfo.AccessToken);
            request.Headers.Add("SELNERIOAccessType", "Native");
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
