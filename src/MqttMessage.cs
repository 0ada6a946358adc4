/*
 * Encodes an outgoing MQTT message into bytes from the BaseMessage fields copied in the
 * constructor. The caller picks the encoder: EncodeForeground for a packet of identifier, topic
 * and, for Subscribe, a QoS byte; EncodePing for a bare two-byte packet; Encode for a
 * publish-style packet of topic, optional identifier and payload. Each encoder computes the
 * remaining length first, allocates the exact buffer and writes fields in wire order, carrying
 * forward the offset returned by MqttProtocolUtils.
 */
using BelvoTor;
using System.Buffers;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using Microsoft.Playwright;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

public class MqttMessage
{
    private int _messageType;
    private bool _duplicate;
    private int _qos;
    private bool _retained;
    private string _topic;
    private Payload _payload;
    private int? _messageIdentifier;

    public MqttMessage(
        BaseMessage baseMsg
        )
    {

        _messageType = baseMsg.MessageType;
        _duplicate = baseMsg.Duplicate;
        _qos = baseMsg.QoS;
        _retained = baseMsg.retained;
        _topic = baseMsg.Topic;
        _payload = baseMsg.Payload;
        _messageIdentifier = baseMsg.MessageIdentifier;
    }

    public byte[] EncodeForeground()
    {

        // Header
        int header = (this._messageType & 0xf) << 4;
        // Sets bit 1 of the fixed header, the flag value MQTT requires in SUBSCRIBE and
        // UNSUBSCRIBE headers.
        header |= 2;
        // Length computation
        int topicStrLen = MqttProtocolUtils.UTF8Length(this._topic);
        // Sized for a 2-byte identifier, a 2-byte topic length and the topic, plus one QoS byte
        // for a SUBSCRIBE.
        int variableLength = 2 + topicStrLen + 2;
        // Example: a Subscribe on topic "a/b" has 2 + 3 + 2 + 1 = 8 variable bytes, giving a
        // 10-byte buffer with a one-byte remaining length.
        if (this._messageType == MessageType.Subscribe)
        {
            variableLength++;
        }

        byte[] remainingLength = MqttProtocolUtils.EncodeMultiByteInt(variableLength);

        // Allocate buffer
        byte[] buffer = new byte[1 + remainingLength.Length + variableLength];
        int offset = 0;

        // Write header
        buffer[offset++] = (byte)header;

        Buffer.BlockCopy(remainingLength, 0, buffer, offset, remainingLength.Length);
        offset += remainingLength.Length;

        // The identifier is written before the topic; with no identifier its two bytes stay zero.
        if (_messageIdentifier != null)
        {
            Dictionary<int, byte[]> result = MqttProtocolUtils.WriteUInt16BE(this._messageIdentifier.Value, buffer, offset);
            var pair = result.First();
            offset = pair.Key;
            buffer = pair.Value;
        }
        else
        {
            offset += 2;
        }

        // Write topic string
        Dictionary<int, byte[]> writeStringResult = MqttProtocolUtils.WriteString(this._topic, topicStrLen, buffer, offset);
        var pair1 = writeStringResult.First();
        offset = pair1.Key;
        buffer = pair1.Value;

        if (this._messageType == MessageType.Subscribe)
        {
            // The QoS is cast to one byte, the requested QoS for the single topic filter in this
            // packet.
            buffer[offset++] = (byte)this._qos;
        }

        return buffer;
    }

    public byte[] EncodePing()
    {
        // Header
        int header = (this._messageType & 0xf) << 4;

        // Allocate buffer
        byte[] buffer = new byte[2];

        // Write header
        buffer[0] = (byte)header;
        return buffer;
    }

    public byte[] Encode()
    {
        // Header
        int header = (this._messageType & 0xf) << 4;

        // Duplicate sets bit 3 and QoS fills bits 1 and 2; type 3 with QoS 1 gives 0x30 | 0x02 =
        // 0x32.
        if (this._duplicate) header |= 1 << 3;
        header |= (this._qos << 1);
        if (this._retained && header != 0x01) header |= 1;

        // Length computation
        int topicStrLen = MqttProtocolUtils.UTF8Length(this._topic);
        int variableLength = topicStrLen + 2;
        // Only QoS 1 and above carry a 2-byte identifier after the topic. Example: QoS 1, topic
        // "t", payload "hi" gives 3 + 2 + 2 = 7 variable bytes in a 9-byte buffer.
        int identifierLength = this._qos == 0 ? 0 : 2;
        variableLength += identifierLength;
        // The payload is converted to UTF-8 once, and the same array is both measured here and
        // copied below, so the length and the content agree.
        byte[] payloadMessage = this._payload.Byte();
        variableLength += payloadMessage.Length;

        byte[] remainingLength = MqttProtocolUtils.EncodeMultiByteInt(variableLength);

        // Allocate buffer
        byte[] buffer = new byte[1 + remainingLength.Length + variableLength];
        int offset = 0;

        // Write header
        buffer[offset++] = (byte)header;

        // Write remaining length
        Buffer.BlockCopy(remainingLength, 0, buffer, offset, remainingLength.Length);
        offset += remainingLength.Length;

        // Write topic string
        Dictionary<int, byte[]> writeStringResult = MqttProtocolUtils.WriteString(this._topic, topicStrLen, buffer, offset);
        var pair1 = writeStringResult.First();
        offset = pair1.Key;
        buffer = pair1.Value;

        if (this._qos != 0)
        {
            // A null identifier is written as 0.
            Dictionary<int, byte[]> writeUInt16BEResult = MqttProtocolUtils.WriteUInt16BE(this._messageIdentifier ?? 0, buffer, offset);
            var pair2 = writeUInt16BEResult.First();
            offset = pair2.Key;
            buffer = pair2.Value;
        }

        // Append payload
        Buffer.BlockCopy(payloadMessage, 0, buffer, offset, payloadMessage.Length);

        return buffer;
    }
}
