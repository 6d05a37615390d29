using System;
using SQLite;

namespace SafeChat.DataAccess.Models
{
    /// <summary>
    /// A chat message of a matter. Id is the local row key; MessageId is the server's id, null until
    /// the server has the message, and SourceMessageId the id the sending device gave it.
    /// </summary>
    public class ChatMessage
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int? MessageId { get; set; }
        [Indexed]
        public string SourceMessageId { get; set; }
        public string Text { get; set; }
        public string MessageSenderId { get; set; }
        public string ToUserId { get; set; }
        [Indexed]
        public string MatterId { get; set; }
        public DateTime? DateViewed { get; set; }
        public DateTime? DatePosted { get; set; }
        public bool NewMessage { get; set; }
        public bool Deleted { get; set; }
        public bool IsMilestone { get; set; }
        public bool MessagePending { get; set; }

        public string DocVersionId { get; set; }
        public int? DocVersion { get; set; }
        public string DocumentNote { get; set; }
        public string DocumentName { get; set; }
        public string DocumentFileName { get; set; }
        public DateTime? DocumentLastAccessed { get; set; }
        public DateTime? DocumentOnDate { get; set; }
        public string DocumentAESKey { get; set; }
        public string DocumentAESIV { get; set; }
        public string DocumentStatus { get; set; }
        public string DocumentContainer { get; set; }
        public string DocumentPath { get; set; }
        public string DocumentDraftPath { get; set; }
        public bool DocumentPending { get; set; }

        /// <summary>
        /// True only while the list shows a message this device is sending; never stored.
        /// </summary>
        [Ignore]
        public bool MessageSending { get; set; }
    }
}
