namespace SafeChat.Droid.Helpers
{
    /// <summary>
    /// Row view types of MessageListRecyclerAdapter: who sent the message and what it carries.
    /// </summary>
    public static class MessageType
    {
        public const int Sender = 0;
        public const int Receiver = 1;
        public const int DocSender = 2;
        public const int DocReceiver = 3;
        public const int SenderPending = 4;
        public const int DocSenderPending = 5;
        public const int DocReceiverPending = 6;
        public const int DocSenderEditable = 7;
        public const int DocReceiverEditable = 8;
    }
}
