using System;
using SafeChat.DataAccess.Models;

namespace SafeChat.Droid.Helpers
{
    /// <summary>
    /// Carries a message the server has accepted to subscribers of MessageSender.onMessageSent.
    /// </summary>
    public class ChatMessageSentEvent : EventArgs
    {
        public ChatMessage chatMessage { get; set; }
    }
}
