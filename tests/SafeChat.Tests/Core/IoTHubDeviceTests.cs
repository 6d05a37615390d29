// The core's IoTHubDevice against a hub on loopback that answers each call as the test says: what its send and
// receive loops do when a message is queued during a send, a receive fails, and the device disconnects.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Core.Network.IoTHub;
using Xunit;

namespace SafeChat.Tests.Core
{
    public class IoTHubDeviceTests : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly BlockingCollection<(string Method, string Body)> requests = new BlockingCollection<(string, string)>();
        readonly ConcurrentQueue<Exception> errors = new ConcurrentQueue<Exception>();
        readonly IoTHubDevice device;
        /// <summary>How the hub answers a call: status and body (a body with a receive carries a message).</summary>
        Func<string, string, Task<(int, string)>> answer = async (method, body) =>
        {
            if (method == "GET") await Task.Delay(100);
            return (method == "GET" ? 204 : 200, null);
        };

        public IoTHubDeviceTests()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    _ = Task.Run(async () =>
                    {
                        var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        requests.Add((context.Request.HttpMethod, body));
                        var (status, reply) = await answer(context.Request.HttpMethod, body);
                        context.Response.StatusCode = status;
                        if (reply != null)
                        {
                            context.Response.Headers["ETag"] = "\"lock-1\"";
                            context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(reply));
                        }
                        try { context.Response.Close(); } catch (Exception) { }
                    });
                }
            });
            device = new IoTHubDevice { HostName = "127.0.0.1:" + port, DeviceId = "phone-1", DeviceKey = Convert.ToBase64String(new byte[32]) };
        }

        public void Dispose()
        {
            device.Disconnect();
            listener.Stop();
        }

        string NextPost()
        {
            for (var end = DateTime.Now.AddSeconds(5); requests.TryTake(out var request, end - DateTime.Now > TimeSpan.Zero ? end - DateTime.Now : TimeSpan.Zero);)
                if (request.Method == "POST") return request.Body;
            return null;
        }

        [Fact]
        public void MessageQueuedDuringASendIsSentNext()
        {
            var firstArrived = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            answer = async (method, body) =>
            {
                if (method == "GET") { await Task.Delay(100); return (204, null); }
                if (body != "first") return (200, null);
                firstArrived.Set();
                release.Wait(5000);
                return (200, null);
            };
            Assert.True(device.Connect());
            device.SendMessage("first");
            Assert.True(firstArrived.Wait(5000));
            device.SendMessage("second");
            release.Set();

            Assert.Equal("first", NextPost());
            Assert.Equal("second", NextPost());
        }

        [Fact]
        public void FailedReceiveIsReportedAndEndsTheLink()
        {
            var received = new BlockingCollection<string>();
            device.onReceivedMessage += (s, e) => received.Add(e.Message);
            device.OnError += (s, e) => errors.Enqueue(e);
            answer = (method, body) => Task.FromResult(method == "GET" ? (200, "hello") : (500, (string)null));
            Assert.True(device.Connect());

            Assert.True(received.TryTake(out var message, 5000));
            Assert.Equal("hello", message);
            for (int i = 0; i < 50 && device.IsConnected; i++) Thread.Sleep(100);
            Assert.False(device.IsConnected);
            Assert.Single(errors);
        }

        [Fact]
        public void DisconnectEndsBothLoops()
        {
            device.OnError += (s, e) => errors.Enqueue(e);
            Assert.True(device.Connect());
            device.Disconnect();
            Thread.Sleep(300);
            while (requests.TryTake(out _)) { }

            device.SendMessage("after sign-out");
            Thread.Sleep(500);
            Assert.Empty(requests);
            Assert.Empty(errors);
        }
    }
}
