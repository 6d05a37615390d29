using System;
using SQLite;

namespace SafeChat.DataAccess.Models
{
    /// <summary>
    /// Links a chat user to a matter.
    /// </summary>
    public class ChatMatterUser
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Indexed]
        public string MatterId { get; set; }
        [Indexed]
        public string UserId { get; set; }
        public DateTime LastModified { get; set; }
    }
}
