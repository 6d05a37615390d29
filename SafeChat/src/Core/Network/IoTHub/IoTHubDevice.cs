using System;
using System.Threading.Tasks;
using Microsoft.Azure.Devices.Client;
using System.Text;
using System.Threading;

namespace Core.Network.IoTHub
{
    /// <summary>
    /// Keeps one device link to an IoT hub over HTTP, with a send loop and a receive loop sharing
    /// one cancellation token.
    /// </summary>
    public class IoTHubDevice 
    {
        DeviceClient deviceClinet;
        /// <summary>
        /// Disconnect cancels it, which ends both loops, and puts a new one in its place for the
        /// next Connect.
        /// </summary>
        CancellationTokenSource TokeSource = new CancellationTokenSource();
        bool sendMessage;

        public string DeviceId { get; set; }
        public string DeviceKey { get; set; }
        public string HostName { get; set; }
        public bool IsConnected { get; set; }

        public event EventHandler<IOTMessageEventArgs> onReceivedMessage;
        public event EventHandler<IOTHubConnectionEvent> OnConnectionStateChanged;
        public event EventHandler<Exception> OnError;

        private string outgoingMessage { get; set; }

        public enum ConnectionState
        {
            Connected,
            DisConnected,
            Disabled,
            Retrying
        }

        /// <summary>
        /// For example, host h, device d and key k give "HostName=h;DeviceId=d;SharedAccessKey=k".
        /// </summary>
        private string ConnectionString()
        {
            return "HostName=" + HostName + ";DeviceId=" + DeviceId + ";SharedAccessKey=" + DeviceKey;
        }

        public bool Connect()
        {
            try
            {
                // A second Connect first closes the previous client and ends its loops.
                Disconnect();
                // The client is built over HTTP 1, so receiving works by polling rather than by a
                // held connection.
                deviceClinet = DeviceClient.CreateFromConnectionString(ConnectionString(), TransportType.Http1);
                // The loops keep to this client, so a later Connect's client is not touched by them.
                var client = deviceClinet;
                client.SetConnectionStatusChangesHandler(ConnectionStatusChanged);
                // The open is waited for, so an open failure is caught below and Connect returns false.
                client.OpenAsync().GetAwaiter().GetResult();
                IsConnected = true;
                Console.WriteLine("IoTHubDevice Connected. ");

                CancellationToken ct = TokeSource.Token;
                // Send loop: polls the flag once a millisecond and sends whatever text is current.
                Task.Factory.StartNew(async () =>
                {
                    do
                    {
                        // Only one message is held; a second SendMessage before the loop picks up
                        // the first overwrites it.
                        if (sendMessage == true)
                        {
                            Console.WriteLine("Sending Message to Iot Hub");
                            string messageString;
                            // Taken before the send, so a message queued while it runs is sent next.
                            lock (this)
                            {
                                messageString = outgoingMessage;
                                sendMessage = false;
                                outgoingMessage = null;
                            }
                            var messageBody = Encoding.UTF8.GetBytes(messageString);

                            try
                            {
                                var message = new Message(messageBody);
                                await client.SendEventAsync(message);
                            }
                            catch (Exception ex)
                            {
                                OnError?.Invoke(this, ex);
                            }
                        }
                        await Task.Delay(1);
                    } while (!ct.IsCancellationRequested);
                }, ct);

                Task.Factory.StartNew(async () =>
                {
                    do
                    {
                        try
                        {
                            // Each received message is raised as UTF-8 text and then completed, so the
                            // hub does not deliver it again.
                            Microsoft.Azure.Devices.Client.Message receivedMessage = await client.ReceiveAsync();
                            if (receivedMessage != null)
                            {
                                string messageData = Encoding.UTF8.GetString(receivedMessage.GetBytes());
                                OnMessageReceived(messageData);
                                await client.CompleteAsync(receivedMessage);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed receive is reported, unless Disconnect closed the client, and
                            // ends receiving until the next Connect.
                            if (!ct.IsCancellationRequested)
                            {
                                OnError?.Invoke(this, ex);
                            }
                            break;
                        }
                    } while (!ct.IsCancellationRequested);

                    // Reached after cancellation or a failed receive; then the client is closed and,
                    // unless a later Connect replaced it, the flag cleared.
                    client.CloseAsync().GetAwaiter().GetResult();
                    if (client == deviceClinet)
                    {
                        IsConnected = false;
                    }
                }, ct);

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                IsConnected = false;
                OnError?.Invoke(this, e);
                return false;
            }
        }

        /// <summary>
        /// Cancels the token, so both loops end, and closes the client.
        /// </summary>
        public void Disconnect()
        {
            if (deviceClinet != null)
            {
                TokeSource.Cancel();
                TokeSource = new CancellationTokenSource();
                deviceClinet.CloseAsync().GetAwaiter().GetResult();
                IsConnected = false;
                Console.WriteLine("IoTHubDevice Disconnected. ");
            }
        }

        /// <summary>
        /// Maps the SDK status to this class's state; IsConnected stays unchanged while the SDK is
        /// retrying.
        /// </summary>
        void ConnectionStatusChanged(ConnectionStatus status, ConnectionStatusChangeReason reason)
        {
            Console.WriteLine("Connection Status: " + status.ToString());
            Console.WriteLine("Connection Status Change Reason " + reason.ToString());
            Console.WriteLine();

            switch (status)
            {
                case ConnectionStatus.Connected:
                    IsConnected = true;
                    OnConnectionStateChanged?.Invoke(this, new IOTHubConnectionEvent { state = ConnectionState.Connected });
                    break;
                case ConnectionStatus.Disconnected:
                    IsConnected = false;
                    OnConnectionStateChanged?.Invoke(this, new IOTHubConnectionEvent { state = ConnectionState.DisConnected });
                    break;
                case ConnectionStatus.Disabled:
                    IsConnected = false;
                    OnConnectionStateChanged?.Invoke(this, new IOTHubConnectionEvent { state = ConnectionState.Disabled});
                    break;
                case ConnectionStatus.Disconnected_Retrying:
                    OnConnectionStateChanged?.Invoke(this, new IOTHubConnectionEvent { state = ConnectionState.Retrying });
                    break;
            }
        }

        /// <summary>
        /// Text and flag are set together, under the lock the send loop takes them by.
        /// </summary>
        public void SendMessage(string message)
        {
            lock (this)
            {
                outgoingMessage = message;
                sendMessage = true;
            }
        }
            
        protected virtual void OnMessageReceived(string message)
        {
            if (onReceivedMessage != null)
                onReceivedMessage(this, new IOTMessageEventArgs { Message = message });
        }
    }

    public class IOTMessageEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class IOTHubConnectionEvent : EventArgs
    {
        public IoTHubDevice.ConnectionState state { get; set; }
    }
}
