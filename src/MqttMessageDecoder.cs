/*
 * Splits a byte buffer into decoded MQTT packets. DecodeByteMessage calls DecodeMessage repeatedly
 * from offset 0, and each call returns the next packet and the position after it. When a packet is
 * incomplete, DecodeMessage returns no message and rolls the position back to that packet's first
 * byte, so the loop stops and the unread tail comes back as Remaining. Malformed fields throw
 * InvalidOperationException, which leaves DecodeByteMessage, so packets already decoded in that
 * call are not returned.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;
using BelvoTor;
using System;
using System.Collections.Generic;
using System.Linq;

public class MqttMessageDecoder
{
    public static DecodeByteMessageResult DecodeByteMessage(byte[] buffer)
    {
        List<WireMessage> messages = new List<WireMessage>();

        int offset = 0;
        // An empty buffer skips the loop and yields no messages and a null Remaining.
        while (offset < buffer.Length)
        {
            DecodeMessageResult decodeMsgResult = DecodeMessage(buffer, offset);
            WireMessage message = decodeMsgResult.WireMessage;
            offset = decodeMsgResult.Position;
            if (message != null)
                messages.Add(message);
            else
                break;
        }

        byte[]? remaining = null;

        // Remaining stays null when every byte was consumed; otherwise it is a fresh copy starting
        // where the last complete packet ended.
        if(offset < buffer.Length)
            remaining = new ArraySegment<byte>(buffer, offset, buffer.Length - offset).ToArray();

        return new DecodeByteMessageResult
        {
            Messages = messages,
            Remaining = remaining
        };
    }

    private static DecodeMessageResult DecodeMessage(byte[] buffer, int offset)
    {
        // Saved so that an incomplete packet can report its own start as the position.
        int rollBackTo = offset;
        int controlByte = buffer[offset];
        int messageType = (controlByte >> 4) & 0xf;

        offset++;

        MqttProtocolUtils.DecodeResult? remainingLengthResult = MqttProtocolUtils.DecodeMultiByteInt(buffer, offset);
        if(remainingLengthResult == null)
        {
            return new DecodeMessageResult
            {
                Position = rollBackTo,
                WireMessage = null
            };
        }

        offset = remainingLengthResult.Offset;
        // Example: with the control byte at 0 and length bytes C1 02, offset becomes 3 and
        // messageEnd 321 + 3 = 324, so a buffer shorter than 324 bytes counts as incomplete.
        int messageEnd = remainingLengthResult.Value + offset;

        if (messageEnd > buffer.Length)
        {
            // No enough data in buffer for this message, wait for more.
            return new DecodeMessageResult
            {
                Position = rollBackTo,
                WireMessage = null
            };
        }

        WireMessage? message = null;
        switch(messageType)
        {
            case 2:
                EnsureAvailable(offset, 2, messageEnd);
                // Bit 0 of the first variable byte is the session-present flag; the second byte is
                // the return code.
                bool sessionPresent = (buffer[offset++] & 0x01) != 0;
                byte returnCode = buffer[offset++];

                message = new ConnAckMessage(messageType, sessionPresent, returnCode);
                break;

            case MessageType.Publish:
                EnsureAvailable(offset, 2, messageEnd);
                int topicStrLen = MqttProtocolUtils.ReadUInt16BE(buffer, offset);
                offset += 2;

                EnsureAvailable(offset, topicStrLen, messageEnd);
                string topic = MqttProtocolUtils.ConvertUTF8ToString(buffer, offset, topicStrLen);
                offset += topicStrLen;

                int? messageIdentifier = null;

                // QoS comes from bits 1 and 2 of the control byte; the retain and duplicate bits
                // are not read, so PublishMessage receives null for both and sets them to false.
                int qos = (controlByte & 0x06) >> 1;
                if (qos > 0)
                {
                    EnsureAvailable(offset, 2, messageEnd);
                    messageIdentifier = MqttProtocolUtils.ReadUInt16BE(buffer, offset);
                    offset += 2;
                }

                // The payload is every byte left before messageEnd and may be empty.
                byte[] payloadMessage = new byte[messageEnd - offset];
                Buffer.BlockCopy(buffer, offset, payloadMessage, 0, payloadMessage.Length);

                message = new PublishMessage(messageType, topic, payloadMessage, qos, messageIdentifier, null, null);
                break;

            case MessageType.Ping: //PINGREQ
                message = new PingReqMessage(messageType);
                break;

            case 0x0D: //PINGRESP
                message = new PingRespMessage(messageType);
                break;

            case 4: //PUBACK
            case 11: //UNSUB
                EnsureAvailable(offset, 2, messageEnd);
                // Only the identifier is read; returning Position = messageEnd skips any further
                // bytes in the packet.
                messageIdentifier = MqttProtocolUtils.ReadUInt16BE(buffer, offset);
                message = new AckMessage(messageType, messageType == 4 ? "PUBACK" : "UNSUBACK", messageIdentifier.Value);
                break;

            case 9: //SUBACK
                EnsureAvailable(offset, 2, messageEnd);
                messageIdentifier = MqttProtocolUtils.ReadUInt16BE(buffer, offset);
                offset += 2;

                // Every byte after the identifier is copied as a return code.
                byte[] returnCodeArray = new byte[messageEnd - offset];
                Buffer.BlockCopy(buffer, offset, returnCodeArray, 0, returnCodeArray.Length);

                message = new SubAckMessage(messageType, messageIdentifier.Value, returnCodeArray);
                break;

            default:
                throw new InvalidOperationException($"Invalid MQTT message type {messageType}.");
        }

        return new DecodeMessageResult
        {
            Position = messageEnd,
            WireMessage = message
        };
    }

    private static void EnsureAvailable(int offset, int count, int messageEnd)
    {
        // Written as offset > messageEnd - count rather than offset + count > messageEnd, so a
        // large count cannot overflow; offset 10, count 2, messageEnd 11 throws because 10 > 9.
        if (count < 0 || offset > messageEnd - count)
            throw new InvalidOperationException("Malformed MQTT packet: field exceeds message length.");
    }
}
