/*
 * Calls a tenant-scoped JSON API through one shared HttpClient and unwraps the response envelope.
 * Each public call first awaits initilize, which builds the static client once, checks
 * connectivity, renews an expired token and sets the bearer header. The call then sends its
 * request, reads the body into an HttpResponse, and returns the Payload of an ApiResponseDTO<T>
 * when the status is 2xx and Status is "Success". Any failure inside the try goes through
 * throwCustomException, which maps it to an ApiException. Only RequestTimedOut results are
 * retried, by calling the same method again after a one-second delay, until the instance-wide
 * retry budget is used up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using SOLROTIA.Core.Contracts.Logging;
using SOLROTIA.Core.IoC;
using Newtonsoft.Json;
using Plugin.Connectivity;
using SafeChat.Core.Configurations;
using SafeChat.Core.Exceptions;
using SafeChat.Core.Networking.DTO;

namespace SafeChat.Services.Network.Core
{
    /// <summary>
    /// Each instance holds its own host address and retry counter, but the HttpClient and its
    /// default headers are static and so are shared by every instance.
    /// </summary>
    public class SELNERIOHttpClient
    {
        /// <summary>
        /// Read once in the constructor from the configuration's SELNERIOApiEndpoint; URLs are
        /// built by plain string concatenation, so the value needs its own trailing separator
        /// before the tenant id is appended.
        /// </summary>
        private string _hostAddress { get; set; }
        /// <summary>
        /// Recomputed on every read, so a tenant change in user settings takes effect on the next
        /// request; for example host "H/" and tenant "T" give "H/T/api/", and path "x" then yields
        /// "H/T/api/x".
        /// </summary>
        public string APIBaseUrl { get => _hostAddress + userSettingsService.UserSettings.TenantId + "/api/"; }

        private ILogger _logging;
        /// <summary>
        /// Static, so it is created once under httpClientLock and reused by all instances; its
        /// default Authorization header is overwritten before each request, so concurrent calls
        /// share whichever token was set last.
        /// </summary>
        private static HttpClient httpClient { get; set; }
        private static readonly object httpClientLock = new object();
        private IAuthenticationService authenticationService { get; set; }
        private IUserSettingsService userSettingsService { get; set; }

        /// <summary>
        /// Uses the same formula as APIBaseUrl but reads the tenant from the passed service, whose
        /// parameter shadows the field, so a caller can build the URL from other settings.
        /// </summary>
        public string GetAPIBaseURL(IUserSettingsService userSettingsService)
        {
            return _hostAddress + userSettingsService.UserSettings.TenantId + "/api/";
        }

        /// <summary>
        /// The counter belongs to the instance and is never reset, so the three
        /// retries are shared across all calls on that instance, not granted per request.
        /// </summary>
        private int retryCount = 0;
        /// <summary>
        /// Together with retryDelay this allows at most three extra attempts, spaced one second
        /// apart.
        /// </summary>
        private int maxRetryCount = 3;
        private int retryDelay = 1000;// in milliseconds


        public SELNERIOHttpClient(IAuthenticationService authenticationService,IUserSettingsService userSettingsService)
        {
            // The endpoint is resolved here from the container and stays fixed for the life of the
            // instance.
            _hostAddress = DependencyManager.Resolve<IConfigurationManager>().GetCurrent().SELNERIOApiEndpoint;
            _logging = DependencyManager.Resolve<ILogger>();
            this.userSettingsService = userSettingsService;
            this.authenticationService = authenticationService;

        }


        /// <summary>
        /// Runs before every request. It creates the shared client once, requires connectivity, and
        /// renews the token if it has expired. Both failures throw code Offline, which the retry
        /// logic does not retry.
        /// </summary>
        private async Task initilize()
        {
            // Locked, so two concurrent first calls create one client.
            lock (httpClientLock)
            {
                if (httpClient == null)
                {
                    httpClient = new HttpClient();
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Accept", "application/json");
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("SELNERIOAccessType", "Native");
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("APIVersion", "v2");
                }
            }
            
            if (CrossConnectivity.Current.IsConnected)
            {

                // ExpiresOn is compared with local-time DateTime.Now ticks, so it must be stored
                // in that same unit and clock for the expiry check to hold.
                if (DateTime.Now.Ticks > authenticationService.AuthInfo.ExpiresOn)
                {

                    // A false result becomes an Offline ApiException, thrown before any request is
                    // sent.
                    var isSuccessful = await DependencyManager.Resolve<TokenService>().AquireTokenSilentAsync();

                    if (!isSuccessful)
                    {
                        throw new ApiException() { StatusCode = (int)ApiException.ExceptionStatusCode.Offline, Summary = "Failed to Renew Access Token. Please try again later." };
                    }

                }

                // Set on every call after any renewal, so the request that follows carries the
                // current token.
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authenticationService.AuthInfo.AccessToken);
            }
            else
            {
                throw new ApiException() { StatusCode = (int)ApiException.ExceptionStatusCode.Offline, Summary = "The Internet Connection Appears to be Offline." };
            }
        }


        public async Task<T> GetAsync<T>(string path, string errorSummary)
        {
            // Awaited outside the try, so its Offline exceptions bypass the mapping and retry
            // below and reach the caller exactly as thrown.
            await initilize();

            HttpResponse httpResponse = null;

            try
            {

                // The body is read as a string whatever the status, so it is available both for
                // the envelope and for error details.
                HttpResponseMessage response = await httpClient.GetAsync(APIBaseUrl + path);

                httpResponse = new HttpResponse()
                {
                    StatusCode = (int)response.StatusCode,
                    Message = await response.Content.ReadAsStringAsync(),
                };

                if (httpResponse.IsSuccessful)
                {
                    var result = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResponseDTO<T>>(httpResponse.Message);
                    // A 2xx status alone is not success: the envelope's Status must equal
                    // "Success" exactly (an ordinal, case-sensitive compare), otherwise the
                    // server's ErrorDetails message and LogId are surfaced.
                    if (result.Status == "Success")
                    {
                        return result.Payload;
                    }
                    else
                    {

                        throw new ApiException()
                        {
                            StatusCode = httpResponse.StatusCode,
                            Summary = errorSummary,
                            Details = result.ErrorDetails.Message,
                            LogId = result.ErrorDetails.LogId
                        };
                    }


                }
                else
                {
                    // ErrorMessage returns Message when it is non-empty, so the body then appears
                    // twice in Details; for a 404 with an empty body Details becomes "Request
                    // Failed with Status Code: 404." followed by two newlines.
                    throw new ApiException()
                    {
                        StatusCode = httpResponse.StatusCode,
                        Summary = errorSummary,
                        Details = httpResponse.ErrorMessage + ".\n\n" + httpResponse.Message
                    };
                }




            }
            catch (Exception ex)
            {
                // The ApiExceptions thrown just above come back unchanged; any other exception,
                // such as a JSON parse failure, is wrapped with status 0 and the raw body
                // appended.
                var apiEx = throwCustomException(errorSummary, ex, httpResponse?.Message);
                // Only RequestTimedOut, meaning a timeout or HttpRequestException, is retried. Every other
                // ApiException is thrown again unchanged.
                if (apiEx.StatusCode != (int)ApiException.ExceptionStatusCode.RequestTimedOut)
                {
                    throw apiEx;
                }
                else
                {
                    if (retryCount < maxRetryCount)
                    {
                        retryCount++;
                        await Task.Delay(retryDelay);
                        // The recursive call re-runs initilize, so connectivity and token expiry
                        // are checked again before each new attempt.
                        return await GetAsync<T>(path, errorSummary);
                    }
                    else
                    {
                        throw apiEx;
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same flow as GetAsync; the payload string is sent as-is as a UTF-8
        /// application/json body.
        /// </summary>
        public async Task<T> PostAsync<T>(string path, string payload, string errorSummary)

        {
            HttpResponse httpResponse = null;
            await initilize();

            try
            {
                HttpResponseMessage response = await httpClient.PostAsync(APIBaseUrl + path,
                                                                new StringContent(payload, Encoding.UTF8, "application/json"));

                httpResponse = new HttpResponse
                {
                    StatusCode = (int)response.StatusCode,
                    Message = await response.Content.ReadAsStringAsync()
                };

                if (httpResponse.IsSuccessful)
                {

                    var result = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResponseDTO<T>>(httpResponse.Message);
                    if (result.Status == "Success")
                    {
                        return result.Payload;
                    }
                    else
                    {
                        throw new ApiException()
                        {
                            StatusCode = httpResponse.StatusCode,
                            Summary = errorSummary,
                            Details = result.ErrorDetails.Message,
                            LogId = result.ErrorDetails.LogId
                        };
                    }

                }
                else
                {
                    throw new ApiException()
                    {
                        StatusCode = httpResponse.StatusCode,
                        Summary = errorSummary,
                        Details = httpResponse.ErrorMessage + ".\n\n" + httpResponse.Message
                    };
                }

            }
            catch (Exception ex)
            {
                var apiEx = throwCustomException(errorSummary, ex, httpResponse?.Message);
                if (apiEx.StatusCode != (int)ApiException.ExceptionStatusCode.RequestTimedOut)
                {
                    throw apiEx;
                }
                else
                {
                    if (retryCount < maxRetryCount)
                    {
                        retryCount++;
                        await Task.Delay(retryDelay);
                        // Each retry rebuilds the StringContent from the original payload string.
                        return await PostAsync<T>(path, payload, errorSummary);
                    }
                    else
                    {
                        throw apiEx;
                    }
                }
            }
        }


        /// <summary>
        /// Sends a GET with device headers that mark the content as encrypted; the response is
        /// parsed as a plain ApiResponseDTO&lt;T&gt;, the same way GetAsync parses it.
        /// </summary>
        public async Task<T> EncryptedGetAsync<T>(string path, ICryptoService cryptoService, IDeviceInfoService deviceInfoService, string errorSummary)
        {

            await initilize();

            HttpResponse httpResponse = null;


            try
            {
                var url = APIBaseUrl + path;

                // A fresh HttpRequestMessage is built on each attempt, including retries, because
                // a request message can be sent only once.
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
                // Headers.Add validates values, so a SCID or User-Agent that does not parse as a
                // valid header throws here; the catch maps that to status 0 and does not retry it.
                request.Headers.Add("SELNERIO-SCID", deviceInfoService.DeviceInfo.SCID);
                request.Headers.Add("SELNERIOMessageContent", "Encrypted");
                request.Headers.Add("User-Agent", deviceInfoService.DeviceInfo.UserAgent);

                HttpResponseMessage response = await httpClient.SendAsync(request);

                httpResponse = new HttpResponse()
                {
                    StatusCode = (int)response.StatusCode,
                    Message = await response.Content.ReadAsStringAsync()
                };

                if (httpResponse.IsSuccessful)
                {
                    var result = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResponseDTO<T>>(httpResponse.Message);
                    if (result.Status == "Success")
                    {
                        return result.Payload;
                    }
                    else
                    {

                        throw new ApiException()
                        {
                            StatusCode = httpResponse.StatusCode,
                            Summary = errorSummary,
                            Details = result.ErrorDetails.Message,
                            LogId = result.ErrorDetails.LogId
                        };
                    }


                }
                else
                {
                    throw new ApiException()
                    {
                        StatusCode = httpResponse.StatusCode,
                        Summary = errorSummary,
                        Details = httpResponse.ErrorMessage + ".\n\n " + httpResponse.Message
                    };
                }

            }
            catch (Exception ex)
            {
                var apiEx = throwCustomException(errorSummary, ex, httpResponse?.Message);
                if (apiEx.StatusCode != (int)ApiException.ExceptionStatusCode.RequestTimedOut)
                {
                    throw apiEx;
                }
                else
                {
                    if (retryCount < maxRetryCount)
                    {
                        retryCount++;
                        await Task.Delay(retryDelay);
                        return await EncryptedGetAsync<T>(path, cryptoService, deviceInfoService, errorSummary);
                    }
                    else
                    {
                        throw apiEx;
                    }
                }
            }

        }

        /// <summary>
        /// Encrypts the payload, wraps the ciphertext and the metadata in a RequestViewModel, and
        /// posts that as JSON. The caller's metaData object is changed in place, and it is filled
        /// again on every retry.
        /// </summary>
        public async Task<T> EncryptedPostAsync<T>(string path, ICryptoService cryptoService, IDeviceInfoService deviceInfoService, string payload, MetaData metaData, string errorSummary, bool addEncryptHeader = true)
        {
            await initilize();

            HttpResponse httpResponse = null;


            try
            {
                // The HMAC below is computed over these encrypted bytes, not over the plain
                // payload, and the same bytes are sent Base64-encoded.
                byte[] data = cryptoService.EncryptPayload(payload);

                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, APIBaseUrl + path);
                // A non-null deviceInfoService selects a command request and requires metaData to
                // be a PostMetaData; null selects a session request and requires a
                // RegisterMetaData. A wrong type throws InvalidCastException, which the catch maps
                // to status 0 and does not retry.
                if (deviceInfoService != null)
                {

                    request.Headers.Add("SELNERIO-SCID", deviceInfoService.DeviceInfo.SCID);
                    request.Headers.Add("User-Agent", deviceInfoService.DeviceInfo.UserAgent);

                    metaData.SCID = deviceInfoService.DeviceInfo.SCID;
                    metaData.Type = "command";

                    ((PostMetaData)metaData).TennentId = userSettingsService.UserSettings.TenantId;
                    
                }
                else
                {
                    metaData.Type = "session";
                    ((RegisterMetaData)metaData).SessionKeyInfo = cryptoService.GeSessionKey();
                }

                metaData.HMAC = cryptoService.GenerateHMAC(data);
                // DeviceType is the same fixed value for every request sent by this client.
                metaData.DeviceType = "iOS";
                RequestViewModel model = new RequestViewModel();

                model.Payload = Convert.ToBase64String(data);
                model.MetaData = metaData;

                // When the flag is false the body is still encrypted; only the
                // SELNERIOMessageContent marker header is left off.
                if (addEncryptHeader)
                {
                    request.Headers.Add("SELNERIOMessageContent", "Encrypted");
                }
                var content = JsonConvert.SerializeObject(model);
                request.Content = new StringContent(content, Encoding.UTF8, "application/json");

                var response = await httpClient.SendAsync(request);

                httpResponse = new HttpResponse()
                {
                    StatusCode = (int)response.StatusCode,
                    Message = await response.Content.ReadAsStringAsync()
                };

                if (httpResponse.IsSuccessful)
                {
                    var result = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResponseDTO<T>>(httpResponse.Message);
                    if (result.Status == "Success")
                    {
                        return result.Payload;
                    }
                    else
                    {
                        throw new ApiException()
                        {
                            StatusCode = httpResponse.StatusCode,
                            Summary = errorSummary,
                            Details = result.ErrorDetails.Message,
                            LogId = result.ErrorDetails.LogId
                        };
                    }

                }
                else
                {
                    throw new ApiException()
                    {
                        StatusCode = httpResponse.StatusCode,
                        Summary = errorSummary,
                        Details = httpResponse.ErrorMessage + ".\n\n" + httpResponse.Message
                    };
                }

            }
            catch (Exception ex)
            {
                var apiEx = throwCustomException(errorSummary, ex, httpResponse?.Message);
                if (apiEx.StatusCode != (int)ApiException.ExceptionStatusCode.RequestTimedOut)
                {
                    throw apiEx;
                }
                else
                {
                    if (retryCount < maxRetryCount)
                    {
                        retryCount++;
                        await Task.Delay(retryDelay);
                        // The retry passes the original plaintext, so encryption and the HMAC are
                        // computed again for the new attempt.
                        return await EncryptedPostAsync<T>(path, cryptoService, deviceInfoService, payload, metaData, errorSummary, addEncryptHeader);
                    }
                    else
                    {
                        throw apiEx;
                    }
                }
            }

        }

        /// <summary>
        /// Posts data as a single multipart/form-data part named "file", with the given file name
        /// and an octet-stream content type.
        /// </summary>
        public async Task<T> UploadFileAsync<T>(IDeviceInfoService deviceInfoService, string path, byte[] data, string fileName, Dictionary<string, string> headers, string errorSummary)
        {

            await initilize();

            HttpResponse httpResponse = null;


            try
            {
                var fileContent = new ByteArrayContent(data);
                fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/octet-stream");
                fileContent.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data")
                {
                    Name = "file",
                    FileName = fileName
                };

                // The boundary is a constant string, so every upload uses the same part delimiter.
                var multipart = new MultipartFormDataContent("---8d0f01e6b3b5dafaaadaad");

                // Caller headers go on the multipart content headers, not on the request; a name
                // reserved for request headers makes Add throw InvalidOperationException, which
                // the catch maps to status 0 and does not retry.
                foreach (var header in headers)
                {
                    multipart.Headers.Add(header.Key, header.Value);
                }

                multipart.Add(fileContent);

                HttpResponseMessage response = await httpClient.PostAsync(APIBaseUrl + path, multipart);
                httpResponse = new HttpResponse()
                {
                    StatusCode = (int)response.StatusCode,
                    Message = await response.Content.ReadAsStringAsync()
                };

                if (httpResponse.IsSuccessful)
                {

                    var result = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResponseDTO<T>>(httpResponse.Message);
                    if (result.Status == "Success")
                    {
                        return result.Payload;
                    }
                    else
                    {
                        throw new ApiException()
                        {
                            StatusCode = httpResponse.StatusCode,
                            Summary = errorSummary,
                            Details = result.ErrorDetails.Message,
                            LogId = result.ErrorDetails.LogId
                        };
                    }



                }
                else
                {
                    throw new ApiException()
                    {
                        StatusCode = httpResponse.StatusCode,
                        Summary = errorSummary,
                        Details = httpResponse.ErrorMessage + ".\n\n" + httpResponse.Message
                    };
                }

            }
            catch (Exception ex)
            {
                var apiEx = throwCustomException(errorSummary, ex, httpResponse?.Message);
                if (apiEx.StatusCode != (int)ApiException.ExceptionStatusCode.RequestTimedOut)
                {
                    throw apiEx;
                }
                else
                {
                    if (retryCount < maxRetryCount)
                    {
                        retryCount++;
                        await Task.Delay(retryDelay);
                        // The retry resends the same byte array and builds the content objects
                        // again.
                        return await UploadFileAsync<T>(deviceInfoService, path, data, fileName, headers, errorSummary);
                    }
                    else
                    {
                        throw apiEx;
                    }
                }
            }
        }

        /// <summary>
        /// Download file / image and save to local storage
        /// </summary>
        /// <param name="fromSubUrl"></param>
        /// <param name="toPath"></param>
        /// <param name="fileService"></param>
        /// <param name="errorSummary"></param>
        public async Task<HttpResponse> DownloadFileAsync(string fromSubUrl, string toPath, IFileIOService fileService, string errorSummary)
        {

            await initilize();

            HttpResponse httpResponse = null;


            try
            {

                // The request is disposed on exit; on success the response body is streamed
                // straight into the file rather than buffered as a string.
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, APIBaseUrl + fromSubUrl))
                {

                    HttpResponseMessage response = await httpClient.SendAsync(request);
                    if ((int)response.StatusCode >= 200 && (int)response.StatusCode < 299)
                    {
                        // fileService.GetFileStream supplies the destination stream; both streams
                        // are disposed once the copy finishes.
                        using (Stream contentStream = await response.Content.ReadAsStreamAsync())
                        using (var stream = fileService.GetFileStream(toPath))
                        {

                            await contentStream.CopyToAsync(stream);

                            // Message stays null, so the trace line shows an empty message and the
                            // caller only receives status 200.
                            httpResponse = new HttpResponse()
                            {
                                StatusCode = 200,
                            };

                            _logging.Trace(string.Format("DownloadFileAsync, SC: {0}, Message: {1}", httpResponse.StatusCode, httpResponse.Message));

                            return httpResponse;
                        }
                    }
                    else
                    {

                        // The numeric status is carried in Summary rather than in StatusCode, and
                        // the error body is placed in Details.
                        throw new ApiException()
                        {
                            Summary = errorSummary + ". Status Code: " + ((int)response.StatusCode).ToString(),
                            Details = await response.Content.ReadAsStringAsync(),
                        };
                    }
                }

            }
            catch (Exception ex)
            {

                var apiEx = throwCustomException(errorSummary, ex, httpResponse?.Message);
                if (apiEx.StatusCode != (int)ApiException.ExceptionStatusCode.RequestTimedOut)
                {
                    throw apiEx;
                }
                else
                {
                    if (retryCount < maxRetryCount)
                    {
                        retryCount++;
                        await Task.Delay(retryDelay);
                        return await DownloadFileAsync(fromSubUrl, toPath, fileService, errorSummary);
                    }
                    else
                    {
                        throw apiEx;
                    }
                }
            }
        }

        #region General /Utility

        /// <summary>
        /// Maps any exception to an ApiException and returns it without throwing; every caller
        /// throws the result itself. An exception that is already an ApiException is returned as
        /// is.
        /// </summary>
        private ApiException throwCustomException(string errorSummary, Exception ex, string payload)
        {

            if (ex is ApiException apiException) return apiException;

            string message = "";
            // Stays 0 for every case except the two that set RequestTimedOut.
            int statusCode = 0;
            // The default priority; only timeouts lower it to Low.
            ApiExceptionPriority priority = ApiExceptionPriority.Meduim;

            // HttpClient reports timeouts as TaskCanceledException, so they are marked RequestTimedOut and
            // get retried.
            if (ex is TaskCanceledException)
            {
                statusCode = (int)ApiException.ExceptionStatusCode.RequestTimedOut;
                message = "The Request Timed Out.";
                priority = ApiExceptionPriority.Low;
            }
            else if (ex is ArgumentNullException)
            {
                message = "The Request was null";
            }
            else if (ex is InvalidOperationException)
            {
                message = "The Request message was already sent by the HttpClient instance";
            }
            else if (ex is HttpRequestException)
            {
                // Network-level failures share RequestTimedOut with timeouts and are retried the same way.
                statusCode = (int)ApiException.ExceptionStatusCode.RequestTimedOut;
                message = "The request failed due to an underlying issue such as network connectivity, DNS failure, server certificate validation or timeout.";

            }
            else
            {
                // Only this fallback branch keeps the exception's own text and, when a body was
                // read, appends it; the earlier branches never include the body.
                message = ex.Message;
                if (payload != null)
                {
                    message = message + " \n\n" + payload;
                }
            }

            return new ApiException()
            {
                StatusCode = statusCode,
                Summary = errorSummary,
                Details = message,
                Priority = priority
            };
        }

        /// <summary>
        /// Holds the status and the raw body of one response; its parsing properties are computed
        /// on demand.
        /// </summary>
        public class HttpResponse
        {

            /// <summary>
            /// Parses Message on every read, with no caching, so a body that is not valid JSON
            /// throws from this getter.
            /// </summary>
            public HttpResponseDTO Result
            {
                get
                {
                    if (Message == null) { return null; }

                    return Newtonsoft.Json.JsonConvert.DeserializeObject<HttpResponseDTO>(Message);


                }
            }

            /// <summary>
            /// Parses the same body directly as a ResponseData, without the "result" wrapper that
            /// Result expects.
            /// </summary>
            public ResponseData Data
            {
                get
                {
                    if (Message == null) { return null; }

                    return Newtonsoft.Json.JsonConvert.DeserializeObject<ResponseData>(Message);
                }
            }

            /// <summary>
            /// The range is inclusive at both ends, so 204 and 299 both count as successful.
            /// </summary>
            public bool IsSuccessful => StatusCode >= 200 && StatusCode <= 299;

            /// <summary>
            /// If Message is NULL, will return a default message, else return Message
            /// </summary>
            public string ErrorMessage
            {
                get
                {
                    if (!string.IsNullOrEmpty(Message)) { return Message; }
                    return $"Request Failed with Status Code: {StatusCode}";
                }
            }
            public int StatusCode { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// Envelope whose "result" property holds a ResponseData.
        /// </summary>
        public class HttpResponseDTO
        {
            [JsonProperty(PropertyName = "result")]
            public ResponseData Data { get; set; }

        }

        /// <summary>
        /// A payload string plus metadata, mapped from the "payload" and "metaData" JSON keys.
        /// </summary>
        public class ResponseData
        {
            [JsonProperty(PropertyName = "payload")]
            public string Payload { get; set; }

            [JsonProperty(PropertyName = "metaData")]
            public ResponseMetaData MetaData { get; set; }
        }

        /// <summary>
        /// Signature and HMAC strings as sent in the response metadata.
        /// </summary>
        public class ResponseMetaData
        {
            [JsonProperty(PropertyName = "signature")]
            public string Signature { get; set; }

            [JsonProperty(PropertyName = "hmac")]
            public string HMAC { get; set; }

        }

        #endregion
    }
}
