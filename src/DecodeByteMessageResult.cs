/*
 * Result holders for MqttMessageDecoder: a batch of decoded messages with any unconsumed tail
 * bytes, and one packet's message with the position after it.
 */
using System.Collections.Generic;

public class DecodeResult
{
    public int Value { get; set; }
    public int Offset { get; set; }
}

public class DecodeByteMessageResult
{
    public List<WireMessage> Messages { get; set; }
    public byte[] Remaining { get; set; }
}

public class DecodeMessageResult
{
    public int Position { get; set; }
    public WireMessage WireMessage { get; set; }
}
