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
        /// This source is created once per instance and is never cancelled in the shown code, so
        /// both loops keep running.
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
                // The client is built over HTTP 1, so receiving works by polling rather than by a
                // held connection.
                deviceClinet = DeviceClient.CreateFromConnectionString(ConnectionString(), TransportType.Http1);
                deviceClinet.SetConnectionStatusChangesHandler(ConnectionStatusChanged);
                // OpenAsync is not awaited, so IsConnected is set before the open has finished and
                // an open failure is not caught here.
                deviceClinet.OpenAsync();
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
                            var messageString = outgoingMessage;
                            var messageBody = Encoding.UTF8.GetBytes(messageString);

                            try
                            {
                                var message = new Message(messageBody);
                                await deviceClinet.SendEventAsync(message);
                            }
                            catch (Exception ex)
                            {
                                // OnError has no null check, so a send failure with no subscriber
                                // throws inside this loop.
                                OnError(this,ex);
                            }
                            sendMessage = false;
                            outgoingMessage = null;
                        }
                        await Task.Delay(1);
                    } while (!ct.IsCancellationRequested);
                }, ct);

                Task.Factory.StartNew(async () =>
                {
                    do
                    {
                        // Each received message is raised as UTF-8 text and then completed, so the
                        // hub does not deliver it again.
                        Microsoft.Azure.Devices.Client.Message receivedMessage = await deviceClinet.ReceiveAsync();
                        if (receivedMessage != null)
                        {
                            string messageData = Encoding.UTF8.GetString(receivedMessage.GetBytes());
                            OnMessageReceived(messageData);
                            await deviceClinet.CompleteAsync(receivedMessage);
                        }
                    } while (!ct.IsCancellationRequested);

                    // Reached only after cancellation; then the client is closed and the flag
                    // cleared.
                    deviceClinet.CloseAsync().GetAwaiter().GetResult();
                    IsConnected = false;
                }, ct);

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                IsConnected = false;
                // Raised without a null check, so a failed connect with no OnError subscriber
                // throws from the catch.
                OnError(this, e);
                return false;
            }
        }

        /// <summary>
        /// Closes the client but does not cancel the token, so both loops keep running against the
        /// closed client.
        /// </summary>
        public void Disconnect()
        {
            if (deviceClinet != null)
            {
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
                    // The event is raised without a null check, so a status change with no
                    // subscriber throws.
                    OnConnectionStateChanged(this, new IOTHubConnectionEvent { state = ConnectionState.Connected });
                    break;
                case ConnectionStatus.Disconnected:
                    IsConnected = false;
                    OnConnectionStateChanged(this, new IOTHubConnectionEvent { state = ConnectionState.DisConnected });
                    break;
                case ConnectionStatus.Disabled:
                    IsConnected = false;
                    OnConnectionStateChanged(this, new IOTHubConnectionEvent { state = ConnectionState.Disabled});
                    break;
                case ConnectionStatus.Disconnected_Retrying:
                    OnConnectionStateChanged(this, new IOTHubConnectionEvent { state = ConnectionState.Retrying });
                    break;
            }
        }

        /// <summary>
        /// The text is set before the flag so the send loop never sees the flag with the old text.
        /// </summary>
        public void SendMessage(string message)
        {
            outgoingMessage = message;
            sendMessage = true;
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
