/*
 * JSON envelope exchanged with the hub: a base64 encrypted payload plus unencrypted metadata
 * holding an identifier, HMAC, device type, tenant and kind.
 */
using System;

namespace SafeChat.Droid
{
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
}
