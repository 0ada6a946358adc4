namespace BelvoTor
{
    /// <summary>
    /// MQTT packet types, the high nibble of a packet's first byte.
    /// </summary>
    public static class MessageType
    {
        public const int Connect = 1;
        public const int Publish = 3;
        public const int Subscribe = 8;
        public const int Ping = 12;
    }
}
