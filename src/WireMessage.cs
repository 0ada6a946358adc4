/*
 * A shared shape for decoded and constructed MQTT packets: WireMessage holds nullable fields for
 * every packet kind, and each subclass constructor sets only the fields of its own kind, leaving
 * the rest null. MqttMessageDecoder creates ConnAckMessage, PublishMessage, PingReqMessage,
 * PingRespMessage, AckMessage and SubAckMessage; ConnectkMessage carries a client id and untyped
 * options.
 */
using System;

public abstract class WireMessage
{
    public bool? Duplicate { get; set; }
    public int? MessageIdentifier { get; set; }
    public int? MessageType { get; set; }
    public BelvoTor.Payload? Payload { get; set; }
    public int? QoS { get; set; }
    public bool? Retained { get; set; }
    public string Topic { get; set; }

    // CONNECT
    public string ClientId { get; set; }
    public object ConnectOptions { get; set; }

    public bool? SessionPresent { get; set; }
    public byte? ReturnCode { get; set; }
}
    
public class ConnAckMessage : WireMessage
{
    public ConnAckMessage(int messageType, bool sessionPresent, byte returnCode)
    {
        MessageType = messageType;
        SessionPresent = sessionPresent;
        ReturnCode = returnCode;
    }
}
public class ConnectkMessage : WireMessage
{
    public ConnectkMessage(int messageType, string clientId, object connectOptions)
    {
        MessageType = messageType;
        ClientId = clientId;
        ConnectOptions = connectOptions;
    }
}

public class PublishMessage : WireMessage
{
    public PublishMessage(int messageType, string topic, byte[] payloadMessage, int qos, int? messageIdentifier = null, bool? retained = null, bool? duplicate = null)
    {
        MessageType = messageType;

        // The payload bytes go through the hand-written UTF-8 reader, so a truncated sequence ends
        // the text with U+FFFD.
        string payloadString = MqttProtocolUtils.ConvertUTF8ToString(payloadMessage, 0, payloadMessage.Length);

        Topic = topic;
        Payload = new BelvoTor.Payload(payloadString);
        QoS = qos;
        MessageIdentifier = messageIdentifier;
        // A null retained or duplicate becomes false, so these two properties are never null on a
        // PublishMessage.
        Retained = retained ?? false;
        Duplicate = duplicate ?? false;

        // Only QoS 1 is checked, after all properties are set; the decoder always supplies an
        // identifier when QoS is above zero, so it never reaches this throw.
        if (QoS == 1 && MessageIdentifier == null)
        {
            throw new System.ArgumentException("Argument Invalid. MessageIdentifier: null and Qos: 1");
        }
    }
}

public class PingReqMessage : WireMessage
{
    public PingReqMessage(int messageType) => MessageType = messageType;
}

public class PingRespMessage : WireMessage
{
    public PingRespMessage(int messageType) => MessageType = messageType;
}

public class AckMessage : WireMessage
{
    // AckMessage represents PUBACK and UNSUBACK packets.
    public AckMessage(int messageType, string type, int messageIdentifier)
    {
        MessageType = messageType;
        MessageIdentifier = messageIdentifier;
    }
}

public class SubAckMessage : WireMessage
{
    public SubAckMessage(int messageType, int messageIdentifier, byte[] returnCodes)
    {
        MessageType = messageType;
        MessageIdentifier = messageIdentifier;
    }
}
