/*
 * Sends and receives encrypted chat messages through an IoT hub device connection, kept as one
 * shared instance reached through Current. Conntect stores the authentication, device-info and
 * crypto services and opens the connection; SendMessage and the receive handler both use those
 * stored services, so Conntect must run first. Outgoing messages are serialized, encrypted, signed
 * with an HMAC and wrapped in an envelope with device and tenant metadata. Incoming envelopes are
 * checked against their HMAC, decrypted and raised as onReceivedMessage. Connection state changes
 * update a text status before being passed on to subscribers, and device errors go to the shared
 * error handler.
 */
namespace SafeChat.Core.Networking.IoT;

using System;
using global::Core.Network.IoTHub;
using SOLROTIA.Core.IoC;
using Newtonsoft.Json;
using SafeChat.Core.Configurations;
using SafeChat.Core.Contracts.Common;
using SafeChat.Core.DTO;
using SafeChat.Services;
using SafeChat.Services.Network.Service;

public class IOTHubClient
{
    //========================================================
    // Public Memebers
    //========================================================

    public event EventHandler<ChatMessageEventArgs> onReceivedMessage;
    public event EventHandler<IOTHubConnectionEvent> OnConnectionStateChanged;
    public bool IsConnected
    {
        get
        {
            return iotDevice.IsConnected;
        }
    }

    /// <summary>
    /// Text form of the last known connection state, updated by the state-change handler; it stays
    /// "Not Initialized" until the device reports a state listed there.
    /// </summary>
    public string currentConnectivityStatus = "Not Initialized";

    /// <summary>
    /// Creates the instance on first access and returns that same instance afterwards; with a
    /// private constructor, this is the only way to obtain one.
    /// </summary>
    public static IOTHubClient Current { get
        {
            if(current == null)
            {
                current = new IOTHubClient();
            }
            return current;
        } }

    //========================================================
    // Private Memebers
    //========================================================

    static IOTHubClient current { get; set; }

    /// <summary>
    /// Read from the current configuration on each Conntect call that reaches the connect step, so
    /// a configuration change applies to the next connection attempt.
    /// </summary>
    string _iotHubHostName
    {
        get
        {
            return DependencyManager.Resolve<IConfigurationManager>().GetCurrent().IoTHubHostName;
        }
    }

    IoTHubDevice iotDevice { get; set; }
    ICryptoService cryptoService { get; set; }
    IDeviceInfoService deviceInfoService { get; set; }
    /// <summary>
    /// Resolved from the container on every access rather than stored, so each send reads the
    /// current profile and tenant.
    /// </summary>
    IUserSettingsService userSettingsService
    {
        get
        {
            return DependencyManager.Resolve<IUserSettingsService>();
        }
    }
    IAuthenticationService authService { get; set; }

    private IOTHubClient()
    {
        iotDevice = new IoTHubDevice();
        iotDevice.onReceivedMessage += OnMessageReceived;
        iotDevice.OnConnectionStateChanged += (object sender, IOTHubConnectionEvent e) =>
        {
            // States without a case here leave the previous status text unchanged, but the event
            // is still passed on below.
            switch (e.state)
            {
                case IoTHubDevice.ConnectionState.Connected:
                    currentConnectivityStatus = "Connected";
                    break;
                case IoTHubDevice.ConnectionState.DisConnected:
                    currentConnectivityStatus = "DisConnected";
                    break;
                case IoTHubDevice.ConnectionState.Disabled:
                    currentConnectivityStatus = "Disabled";
                    break;
                case IoTHubDevice.ConnectionState.Retrying:
                    currentConnectivityStatus = "Retrying";
                    break;
                default:
                    break;
            }
            OnConnectionStateChanged?.Invoke(sender, e);
        };
        // Device errors are not rethrown; they are shown to the user with the message as summary
        // and the full exception text as details.
        iotDevice.OnError += (object sender, System.Exception e) =>
        {
            DependencyManager.Resolve<IErrorHandler>().showError(new ErrorViewModel()
            {
                Summary = "IOTHub connection failed with error. " + e.Message,
                Details = e.ToString()
            });
        };
    }

    public bool Conntect(IAuthenticationService authService,
                                IDeviceInfoService deviceInfo,
                                    ICryptoService cryptoService)
    {
        // The services are stored before the connected check, so a repeat call replaces them even
        // when it returns early.
        this.cryptoService = cryptoService;
        this.deviceInfoService = deviceInfo;
        this.authService = authService;

        // An existing connection returns true without reconnecting, so new host, device id or key
        // values are not applied to it.
        if (iotDevice.IsConnected)
        {
            Console.WriteLine("Already Connected to IOT Hub");
            return true;
        }

        iotDevice.HostName = this._iotHubHostName;
        iotDevice.DeviceId = deviceInfoService.DeviceInfo.IOTHubInfo.IOTHubId;
        iotDevice.DeviceKey = deviceInfoService.DeviceInfo.IOTHubInfo.IOTHubKey;

        return iotDevice.Connect();
    }

    public void Disconnect()
    {
        if (iotDevice != null)
        {
            iotDevice.Disconnect();
        }
    }

	/// <summary>
	/// The chat DTO is serialized to JSON, encrypted to bytes, signed with an HMAC over those
	/// bytes, base64-encoded and wrapped with metadata, then serialized again and sent.
	/// </summary>
	public void SendMessage(string sourceMessageId, string matterId, string text, string docVersionId, string deviceType = "iOS")
    {
        // When disconnected, the message is only logged to the console and dropped; the caller
        // gets no error or return value.
        if (!iotDevice.IsConnected)
        {
            Console.WriteLine("Device Not Connected to IOT Hub");
            return;
        }

        RTSendChatMessageDTO chatMessage = new RTSendChatMessageDTO
		{
			MatterId = matterId,
			SenderId = userSettingsService.UserProfile.Id,
			Text = text,
			SourceMessageID = sourceMessageId,
			DocVersionId = docVersionId

		};


        string rawPayload = JsonConvert.SerializeObject(chatMessage);
        byte[] protectedPayload = cryptoService.EncryptPayload(rawPayload);
        // The HMAC covers the encrypted bytes, not the plain JSON.
        string hmac = cryptoService.GenerateHMAC(protectedPayload);

        string protectedPayLoad64String = System.Convert.ToBase64String(protectedPayload);
        // The tenant comes from the settings saved at login, so messages carry the P_-prefixed or
        // production pointer chosen there.
        string tenntId = userSettingsService.UserSettings.TenantId;

        IOTMessageDTO iotMessage = new IOTMessageDTO
        {
            Payload = protectedPayLoad64String,
            MetaData = new ChatMessageMetaDataDTO
            {
                SCID = deviceInfoService.DeviceInfo.SCID,
                HMAC = hmac,
                DeviceType = deviceType,
                TennentId = tenntId,
                Type = "Message"
            }
        };
        iotDevice.SendMessage(JsonConvert.SerializeObject(iotMessage));
    }

    /// <summary>
    /// Reverses SendMessage: the envelope is parsed, its HMAC checked against the base64 payload
    /// string, then the payload decrypted and parsed as a chat message.
    /// </summary>
    void OnMessageReceived(object source, IOTMessageEventArgs args)
    {
        IOTMessageDTO iotMessageDTO = JsonConvert.DeserializeObject<IOTMessageDTO>(args.Message);
        // A null result, for instance from the JSON text null, is logged and ignored rather than
        // raised.
        if(iotMessageDTO == null)
        {
            Console.WriteLine("Invalid IOT Message: {0}",args.Message);
            return;
        }
        // Messages that fail the HMAC check are dropped with a console line, so subscribers never
        // see them.
        if(!cryptoService.ValidateHMAC(iotMessageDTO.MetaData.HMAC, iotMessageDTO.Payload))
        {
            Console.WriteLine("Invalid HMAC, Aborting Message Processing");
            return;
        }

        ChatMessageDTO chatDTO = JsonConvert.DeserializeObject<ChatMessageDTO>(cryptoService.decryptPayload(iotMessageDTO.Payload));

        // The event fires only when there is a subscriber; with no handler, the decrypted message
        // is discarded.
        if (onReceivedMessage != null)
        {
            onReceivedMessage.Invoke(this, new ChatMessageEventArgs()
            {
                RTChatMessage = chatDTO
            });   
        }
    }
}

/// <summary>
/// Envelope used in both directions: Payload holds the base64 ciphertext and MetaData holds the
/// device, tenant and integrity fields.
/// </summary>
public class IOTMessageDTO
{
    public string Payload { get; set; }
    public ChatMessageMetaDataDTO MetaData { get; set; }
}

public class ChatMessageMetaDataDTO
{
    public string SCID { get; set; }
    public string HMAC { get; set; }
    public string DeviceType { get; set; }
    public string TennentId { get; set; }
    public string Type { get; set; }
}

public class RTSendChatMessageDTO
{
    /// <summary>
    /// These attributes fix the JSON key names, such as matterID and docVersionID, so renaming a
    /// property does not change the serialized form.
    /// </summary>
    [JsonProperty("matterID")]
    public string MatterId { get; set; }
    [JsonProperty("senderId")]
    public string SenderId { get; set; }
    [JsonProperty("text")]
    public string Text { get; set; }
    [JsonProperty("sourceMessageID")]
	public string SourceMessageID { get; set; }
    [JsonProperty("docVersionID")]
    public string DocVersionId { get; set; }

}
