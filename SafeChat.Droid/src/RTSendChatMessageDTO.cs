/*
 * Chat body that IOTHubClient serializes to JSON and encrypts before sending; the JsonProperty
 * attributes set the wire names, such as matterID and docVersionID, apart from the property names.
 */
using Newtonsoft.Json;

namespace SafeChat.Droid
{
    public class RTSendChatMessageDTO
    {
        [JsonProperty(PropertyName = "matterID")]
        public string MatterId { get; set; }

        [JsonProperty(PropertyName = "senderId")]
        public string SenderId { get; set; }
        [JsonProperty(PropertyName = "text")]
        public string Text { get; set; }
        [JsonProperty(PropertyName = "sourceMessageID")]
        public string SourceMessageID { get; set; }
        [JsonProperty(PropertyName = "docVersionID")]
        public string DocVersionId { get; set; }
    }

}
