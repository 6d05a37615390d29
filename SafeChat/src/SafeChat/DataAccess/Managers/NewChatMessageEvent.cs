/*
 * Carries one chat message as the data of a raised event.
 */
using System;
using SafeChat.DataAccess.Models;

namespace SafeChat.DataAccess.Managers
{
    public class NewChatMessageEvent : EventArgs
    {
        public ChatMessage chatMessage { get; set; }
    }
}
