// Stands in for Microsoft.Azure.Devices.Client (the Azure IoT hub device SDK), HTTP 1 transport only:
// the members IoTHubDevice calls, doing real HTTP against the IoT hub routes of the server stand-in.
//
// Hub routes (host = HostName of the connection string, plain http on loopback):
//   POST   /devices/{deviceId}/messages/events               device-to-cloud event, body = message bytes
//   GET    /devices/{deviceId}/messages/deviceBound          cloud-to-device receive, long poll (server holds up
//                                                            to ~20 s): 200 with body and ETag = "lock token";
//                                                            204 when nothing came
//   DELETE /devices/{deviceId}/messages/deviceBound/{lockToken}   complete (the message is not delivered again)
// every route with ?api-version=2020-03-13 and
//   Authorization: SharedAccessSignature sr={url-encoded HostName/devices/deviceId}&sig={sig}&se={expiry}
// sig = Base64(HMAC-SHA256(key = Base64-decoded SharedAccessKey, text = url-encoded resource + "\n" + expiry)),
// expiry in Unix seconds. 401 = bad credential, 404 = unknown device.
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Microsoft.Azure.Devices.Client
{
    public enum TransportType { Http1 = 1 }

    public enum ConnectionStatus { Disconnected, Connected, Disconnected_Retrying, Disabled }

    public enum ConnectionStatusChangeReason
    {
        Connection_Ok, Expired_SAS_Token, Device_Disabled, Bad_Credential, Retry_Expired, No_Network, Communication_Error, Client_Close
    }

    public delegate void ConnectionStatusChangesHandler(ConnectionStatus status, ConnectionStatusChangeReason reason);

    /// <summary>A hub message: its body bytes and, for a received one, the lock token that completes it.</summary>
    public class Message
    {
        readonly byte[] body;

        public Message(byte[] byteArray)
        {
            body = byteArray ?? throw new ArgumentNullException(nameof(byteArray));
        }

        public string LockToken { get; internal set; }

        public byte[] GetBytes() => (byte[])body.Clone();
    }

    /// <summary>A device's link to the hub over HTTP, authenticated by SAS tokens made from the device key.</summary>
    public class DeviceClient
    {
        const string ApiVersion = "api-version=2020-03-13";
        static readonly TimeSpan TokenLife = TimeSpan.FromHours(1);
        static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(2);

        readonly string hostName;
        readonly string deviceId;
        readonly byte[] key;
        readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(90) };
        ConnectionStatusChangesHandler statusHandler;
        ConnectionStatus? status;
        bool closed;

        DeviceClient(string hostName, string deviceId, byte[] key)
        {
            this.hostName = hostName;
            this.deviceId = deviceId;
            this.key = key;
        }

        /// <summary>"HostName=h;DeviceId=d;SharedAccessKey=k" (keys case-insensitive).</summary>
        public static DeviceClient CreateFromConnectionString(string connectionString, TransportType transportType)
        {
            if (connectionString == null) throw new ArgumentNullException(nameof(connectionString));
            if (transportType != TransportType.Http1) throw new NotSupportedException("Only TransportType.Http1 is supported.");
            var parts = connectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2)
                .ToDictionary(p => p[0].Trim(), p => p[1].Trim(), StringComparer.OrdinalIgnoreCase);
            if (!parts.TryGetValue("HostName", out var host) || string.IsNullOrEmpty(host)
                || !parts.TryGetValue("DeviceId", out var device) || string.IsNullOrEmpty(device)
                || !parts.TryGetValue("SharedAccessKey", out var sharedKey) || string.IsNullOrEmpty(sharedKey))
                throw new FormatException("The connection string needs HostName, DeviceId and SharedAccessKey.");
            return new DeviceClient(host, device, Convert.FromBase64String(sharedKey));
        }

        public void SetConnectionStatusChangesHandler(ConnectionStatusChangesHandler statusChangesHandler)
        {
            statusHandler = statusChangesHandler;
        }

        /// <summary>HTTP holds no connection: opening marks the client usable and reports it connected.</summary>
        public Task OpenAsync()
        {
            if (closed) throw new ObjectDisposedException(nameof(DeviceClient));
            SetStatus(ConnectionStatus.Connected, ConnectionStatusChangeReason.Connection_Ok);
            return Task.CompletedTask;
        }

        public Task CloseAsync()
        {
            if (!closed)
            {
                closed = true;
                SetStatus(ConnectionStatus.Disabled, ConnectionStatusChangeReason.Client_Close);
                http.Dispose();
            }
            return Task.CompletedTask;
        }

        public async Task SendEventAsync(Message message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            var request = NewRequest(HttpMethod.Post, "/messages/events");
            request.Content = new ByteArrayContent(message.GetBytes());
            request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            using (var response = await SendAsync(request).ConfigureAwait(false))
            {
            }
        }

        /// <summary>
        /// One long poll for a cloud-to-device message; null when none came, or when the hub could not be
        /// reached (then the status is Disconnected_Retrying and the call waits a little before returning).
        /// </summary>
        public async Task<Message> ReceiveAsync()
        {
            HttpResponseMessage response;
            try
            {
                response = await SendAsync(NewRequest(HttpMethod.Get, "/messages/deviceBound")).ConfigureAwait(false);
            }
            catch (HttpRequestException)
            {
                await Task.Delay(RetryDelay).ConfigureAwait(false);
                return null;
            }
            catch (TaskCanceledException)
            {
                if (closed) throw new ObjectDisposedException(nameof(DeviceClient));
                return null;
            }
            using (response)
            {
                if (response.StatusCode == HttpStatusCode.NoContent) return null;
                var body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                return new Message(body) { LockToken = response.Headers.ETag?.Tag.Trim('"') };
            }
        }

        public async Task CompleteAsync(Message message)
        {
            if (string.IsNullOrEmpty(message?.LockToken)) throw new ArgumentException("The message has no lock token.", nameof(message));
            using (await SendAsync(NewRequest(HttpMethod.Delete, "/messages/deviceBound/" + Uri.EscapeDataString(message.LockToken))).ConfigureAwait(false))
            {
            }
        }

        HttpRequestMessage NewRequest(HttpMethod method, string path)
        {
            if (closed) throw new ObjectDisposedException(nameof(DeviceClient));
            var request = new HttpRequestMessage(method, "http://" + hostName + "/devices/" + Uri.EscapeDataString(deviceId) + path + "?" + ApiVersion);
            request.Headers.TryAddWithoutValidation("Authorization", SasToken());
            return request;
        }

        /// <summary>The SAS token for this device, signed with its key.</summary>
        string SasToken()
        {
            var resource = WebUtility.UrlEncode(hostName + "/devices/" + deviceId);
            var expiry = DateTimeOffset.UtcNow.Add(TokenLife).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
            string signature;
            using (var hmac = new HMACSHA256(key))
                signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(resource + "\n" + expiry)));
            return "SharedAccessSignature sr=" + resource + "&sig=" + WebUtility.UrlEncode(signature) + "&se=" + expiry;
        }

        /// <summary>Sends one request, reporting the link's state; throws on a refused or failed request.</summary>
        async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            HttpResponseMessage response;
            try
            {
                response = await http.SendAsync(request).ConfigureAwait(false);
            }
            catch (HttpRequestException)
            {
                if (closed) throw new ObjectDisposedException(nameof(DeviceClient));
                SetStatus(ConnectionStatus.Disconnected_Retrying, ConnectionStatusChangeReason.Communication_Error);
                throw;
            }
            catch (ObjectDisposedException)
            {
                throw new ObjectDisposedException(nameof(DeviceClient));
            }
            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
            {
                response.Dispose();
                SetStatus(ConnectionStatus.Disconnected, ConnectionStatusChangeReason.Bad_Credential);
                throw new IotHubException("The hub refused the device's credentials.");
            }
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                response.Dispose();
                SetStatus(ConnectionStatus.Disconnected, ConnectionStatusChangeReason.Device_Disabled);
                throw new IotHubException("Device " + deviceId + " is not registered with the hub.");
            }
            if (!response.IsSuccessStatusCode)
            {
                var code = (int)response.StatusCode;
                response.Dispose();
                throw new IotHubException("The hub answered " + code + ".");
            }
            SetStatus(ConnectionStatus.Connected, ConnectionStatusChangeReason.Connection_Ok);
            return response;
        }

        void SetStatus(ConnectionStatus newStatus, ConnectionStatusChangeReason reason)
        {
            if (status == newStatus) return;
            status = newStatus;
            statusHandler?.Invoke(newStatus, reason);
        }
    }

    public class IotHubException : Exception
    {
        public IotHubException(string message) : base(message) { }
    }
}
