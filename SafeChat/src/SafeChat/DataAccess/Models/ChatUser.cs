using System;
using SQLite;

namespace SafeChat.DataAccess.Models
{
    /// <summary>
    /// A chat participant, such as a case handler, keyed by the server's user id.
    /// </summary>
    public class ChatUser
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string UserName { get; set; }
        public string EmailAddress { get; set; }
        public bool IsProPicAvailable { get; set; }
        public DateTime LastModified { get; set; }
    }
}
