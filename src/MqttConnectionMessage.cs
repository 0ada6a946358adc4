/*
 * Builds an MQTT CONNECT packet as one byte array. The constructor stores the type, client id and
 * ConnectOptions; Encode sizes the whole buffer first, then writes header, remaining length, a
 * fixed protocol block, flags, keep-alive, client id and username in that order. Each write goes
 * through an MqttProtocolUtils helper that returns the next offset, which Encode passes on to the
 * following step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class MqttConnectionMessage
{
    private int _messageType;
    private string _clientId;
    private ConnectOptions _connectOptions;

    /// <summary>
    /// Copied verbatim right after the remaining length; its 9 bytes are the PROTOCOL_ID.Length
    /// term of variableLength.
    /// </summary>
    byte[] PROTOCOL_ID = new byte[] { 0x00, 0x06, 0x4D, 0x51, 0x49, 0x73, 0x64, 0x70, 0x03 };
    public MqttConnectionMessage(int messageType, string clientId, ConnectOptions connectOptions)
    {
        this._clientId = clientId;
        this._messageType = messageType;
        this._connectOptions = connectOptions;
    }

    

    public byte[] Encode()
    {
        // Header
        int header = (this._messageType & 0xf) << 4;

        // The 3 extra bytes are the connect-flags byte and the two keep-alive bytes, and each
        // string adds 2 for its length prefix. For client id "ab" and username "u": 12 + 4 + 3 =
        // 19, so the buffer is 1 + 1 + 19 = 21 bytes.
        int variableLength = PROTOCOL_ID.Length + 3;
        variableLength += MqttProtocolUtils.UTF8Length(this._clientId) + 2;
        variableLength += MqttProtocolUtils.UTF8Length(this._connectOptions.UserName) + 2;

        byte[] remainingLength = MqttProtocolUtils.EncodeMultiByteInt(variableLength);

        // Allocate buffer
        byte[] buffer = new byte[1 + remainingLength.Length + variableLength];
        int offset = 0;

        // Write header
        buffer[offset++] = (byte)header;
        Buffer.BlockCopy(remainingLength, 0, buffer, offset, remainingLength.Length);
        offset += remainingLength.Length;

        // Adding protocol ID
        Buffer.BlockCopy(PROTOCOL_ID, 0, buffer, offset, PROTOCOL_ID.Length);
        offset += PROTOCOL_ID.Length;

        // Connect flags
        int connectFlags = 0x82;

        buffer[offset++] = (byte)connectFlags;

        // Keep alive
        Dictionary<int, byte[]> writeUInt16BEResult = MqttProtocolUtils.WriteUInt16BE(_connectOptions.GetKeepAliveIntervalSeconds(), buffer, offset);
        var pair1 = writeUInt16BEResult.First();
        offset = pair1.Key;
        buffer = pair1.Value;

        // Client ID
        Dictionary<int, byte[]> writeStringClientIdResult = MqttProtocolUtils.WriteString(_clientId, MqttProtocolUtils.UTF8Length(_clientId), buffer, offset);
        var pair2 = writeStringClientIdResult.First();
        offset = pair2.Key;
        buffer = pair2.Value;

        // USERNAME
        Dictionary<int, byte[]> writeStringUserNameResult = MqttProtocolUtils.WriteString(this._connectOptions.UserName, MqttProtocolUtils.UTF8Length(this._connectOptions.UserName), buffer, offset);
        var pair3 = writeStringUserNameResult.First();
        offset = pair3.Key;
        buffer = pair3.Value;

        return buffer;
    }
    
}
