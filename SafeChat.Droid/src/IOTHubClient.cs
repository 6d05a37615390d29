/*
 * Sends and receives encrypted chat messages over an IoTHubDevice, through a single lazily created
 * instance. The constructor reads the hub host name from configuration and forwards the device's
 * received-message and connection-state events. Conntect stores the crypto, device-info and auth
 * services that SendMessage and OnMessageReceived rely on, then sets host, id and key and
 * connects. Outgoing text becomes JSON, is encrypted, signed with an HMAC and base64-encoded into
 * an IOTMessageDTO envelope; incoming envelopes are checked, decrypted and raised as
 * onReceivedMessage.
 */
using Core.Network.IoTHub;
using SOLROTIA.Core.IoC;
using Newtonsoft.Json;
using SafeChat.Core.Configurations;
using SafeChat.Droid.Services;
using SafeChat.Services;
using SafeChat.Services.Network.Service;
using System;

using Xamarin.Forms;
using System.Net.Http;
using System.Net.Http.Headers;

using Plugin.Connectivity;

namespace SafeChat.Droid
{
    public class IOTHubClient
    {
        private static IOTHubClient current { get; set; }

        public static IOTHubClient Current
        {
            get
            {
                // The instance is created on first access, so the configuration lookup in the
                // constructor runs at that moment.
                if (current == null)
                {
                    current = new IOTHubClient();
                }
                return current;
            }
        }

        private string _iotHubHostName { get; set; }

        private IoTHubDevice iotDevice { get; set; }

        private ICryptoService cryptoService { get; set; }

        private IDeviceInfoService deviceInfoService { get; set; }


        private IAuthenticationService authService { get; set; }


        public event EventHandler<ChatMessageEventArgs> onReceivedMessage;
        public event EventHandler<IOTHubConnectionEvent> OnConnectionStateChanged;

        public bool IsConnected
        {
            get
            {
                return iotDevice.IsConnected;
            }
        }
        private IOTHubClient()
        {
            // Read once here, so a later configuration change does not reach an existing instance.
            _iotHubHostName = DependencyManager.Resolve<IConfigurationManager>().GetCurrent().IoTHubHostName;

            iotDevice = new IoTHubDevice();
            //subscribe to receiving messages
            iotDevice.onReceivedMessage += OnMessageReceived;

            // The device's own sender is passed through, so subscribers see the device rather than
            // this client as sender.
            iotDevice.OnConnectionStateChanged += (sender, e) =>
            {
                OnConnectionStateChanged?.Invoke(sender, e);
            };
        }

        public bool Conntect(IAuthenticationService authService, IDeviceInfoService deviceInfo, ICryptoService cryptoService)
        {

            // Without network the call returns false before any service is stored.
            if (!CrossConnectivity.Current.IsConnected) { 
                Console.WriteLine("Can not connect to iOT Hub. No internet connection.");
                return false;
            }

            // Services are stored before the already-connected check, so a repeat call replaces
            // them even when it returns true.
            this.cryptoService = cryptoService;
            this.deviceInfoService = deviceInfo;
            this.authService = authService;

            if (iotDevice.IsConnected)
            {
                Console.WriteLine("Already Connected to IOT Hub");
                return true;
            }
            iotDevice.HostName = _iotHubHostName;
            // Id and key come from the static DeviceInfoService.Current, not from the deviceInfo
            // argument.
            iotDevice.DeviceId = DeviceInfoService.Current.DeviceInfo.IOTHubInfo.IOTHubId;
            iotDevice.DeviceKey = DeviceInfoService.Current.DeviceInfo.IOTHubInfo.IOTHubKey;

            return iotDevice.Connect();

        }

        public void Disconnect() {
            iotDevice.Disconnect();
        }

        // Wraps the message in a DTO and serializes it to a string to send out.

        public void SendMessage(string sourceMessageId, string matterId, string text, string docVersionId)
        {
            // When disconnected the message is dropped with only a console line; the caller gets
            // no result.
            if(this.iotDevice.IsConnected == false)
            {
                Console.WriteLine("Device Not Connected to IOT Hub");
                return;
            }

            RTSendChatMessageDTO payload = new RTSendChatMessageDTO();
            payload.MatterId = matterId;
            payload.SenderId = UserSettingsService.Current.UserProfile.Id;
            payload.Text = text;
            payload.SourceMessageID = sourceMessageId;
            payload.DocVersionId = docVersionId;

            var payloadJson = JsonConvert.SerializeObject(payload);
            // The HMAC is computed over the encrypted bytes, before they are base64-encoded for
            // the envelope.
            var encryptedPayload = cryptoService.EncryptPayload(payloadJson);

            var hmac = cryptoService.GenerateHMAC(encryptedPayload);


            var stringPayload = Convert.ToBase64String(encryptedPayload);

            var tenentId = UserSettingsService.Current.UserSettings.TenantId;

            var msgDTO = new IOTMessageDTO();

            msgDTO.Payload = stringPayload;
            // Metadata is not passed through cryptoService, so it travels beside the encrypted
            // payload as plain JSON.
            msgDTO.MetaData = new ChatMessageMetaDataDTO()
            {
                SCID = deviceInfoService.DeviceInfo.SCID,
                HMAC = hmac,
                DeviceType = "Android",
                TennentId = tenentId,
                Type = "Message"
            };

            iotDevice.SendMessage(JsonConvert.SerializeObject(msgDTO));

        }


        private void OnMessageReceived(object source, IOTMessageEventArgs args)
        {
            // A message that deserializes to null is logged and dropped.
            var iotMessage = JsonConvert.DeserializeObject<IOTMessageDTO>(args.Message);

            if (iotMessage == null)
            {
                Console.WriteLine("Invalid IOT Message: {0}", args.Message);
                return;
            }

            // The HMAC is checked against the base64 payload string before anything is decrypted,
            // so a failing message is never decrypted.
            var validHMAC = cryptoService.ValidateHMAC(iotMessage.MetaData.HMAC, iotMessage.Payload);

            if (!validHMAC)
            {
                Console.WriteLine("Invalid HMAC, Aborting Message Processing");
                return;
            }

            var jsonPayload = cryptoService.decryptPayload(iotMessage.Payload);
            var chatMessage = JsonConvert.DeserializeObject<ChatMessageDTO>(jsonPayload);

            // The event is raised only when at least one handler is attached; otherwise the
            // decrypted message is discarded.
            if (this.onReceivedMessage != null)
            {
                onReceivedMessage.Invoke(this, new ChatMessageEventArgs()
                {
                    RTChatMessage = chatMessage
                });
            }

            return;



        }





    }


}
