using System.Text;
using Xunit;

namespace BelvoTor.Tests
{
    public class CodecTests
    {
        private static byte[] Bytes(params object[] parts)
        {
            // Strings become UTF-8 and anything else one byte; Convert.ToByte throws above 255.
            return parts.SelectMany(x => x is string s ? Encoding.UTF8.GetBytes(s) : new[] { Convert.ToByte(x) }).ToArray();
        }

        private static byte[] EncodePublish(string topic, string payload, int qos = 0, int id = 0)
        {
            return new MqttMessage(new BaseMessage { MessageType = MessageType.Publish, Topic = topic, Payload = new Payload(payload), QoS = qos, MessageIdentifier = id }).Encode();
        }

        [Fact]
        public void ConnectCarriesProtocolFlagsKeepAliveClientIdAndUserName()
        {
            var bytes = new MqttConnectionMessage(MessageType.Connect, "mqttwsclient", new ConnectOptions("{\"u\":1}")).Encode();

            // Remaining length 35 = 8 (name) + 1 (level) + 1 (flags) + 2 (keep-alive 15) + 14
            // (client id) + 9 (user name). 0x82 sets the user-name and clean-session flags.
            Assert.Equal(Bytes(0x10, 35, 0, 6, "MQIsdp", 3, 0x82, 0, 15, 0, 12, "mqttwsclient", 0, 7, "{\"u\":1}"), bytes);
        }

        [Fact]
        public void PublishGoesThroughTheDecoderAndBack()
        {
            var bytes = EncodePublish("/ls_req", "héllo €", 1, 7);

            // 0x32 is type 3 (publish) with QoS 1 in bits 1-2.
            Assert.Equal(0x32, bytes[0]);
            var result = MqttMessageDecoder.DecodeByteMessage(bytes);
            var message = Assert.IsType<PublishMessage>(Assert.Single(result.Messages));
            Assert.Equal("/ls_req", message.Topic);
            Assert.Equal("héllo €", message.Payload.String());
            Assert.Equal(1, message.QoS);
            Assert.Equal(7, message.MessageIdentifier);
            Assert.Null(result.Remaining);
        }

        [Fact]
        public void PublishAtQosZeroHasNoIdentifier()
        {
            var bytes = EncodePublish("/t", "x", 0, 9);

            // Length 5 = 2 + 2 for the topic and 1 for the payload. Identifier 9 is dropped at QoS
            // 0.
            Assert.Equal(Bytes(0x30, 5, 0, 2, "/t", "x"), bytes);
            Assert.Null(((PublishMessage)MqttMessageDecoder.DecodeByteMessage(bytes).Messages[0]).MessageIdentifier);
        }

        [Fact]
        public void SubscribeCarriesIdentifierTopicAndQos()
        {
            var bytes = new MqttMessage(new BaseMessage { MessageType = MessageType.Subscribe, Topic = "/t", MessageIdentifier = 5 }).EncodeForeground();

            // 0x82 is subscribe with its reserved bit 1 set; length 7 = 2 (id) + 4 (topic) + 1
            // (QoS).
            Assert.Equal(Bytes(0x82, 7, 0, 5, 0, 2, "/t", 0), bytes);
        }

        [Fact]
        public void PingAndTheServerAnswersDecode()
        {
            var ping = new MqttMessage(new BaseMessage { MessageType = MessageType.Ping }).EncodePing();
            Assert.Equal(Bytes(0xc0, 0), ping);

            // 0xd0 is ping response, 0x20 connack with session-present 1 and code 0, 0x90 suback
            // for id 5, and 0x40 puback for id 7.
            var messages = MqttMessageDecoder.DecodeByteMessage(ping.Concat(Bytes(0xd0, 0, 0x20, 2, 1, 0, 0x90, 3, 0, 5, 0, 0x40, 2, 0, 7)).ToArray()).Messages;

            Assert.IsType<PingReqMessage>(messages[0]);
            Assert.IsType<PingRespMessage>(messages[1]);
            var connAck = Assert.IsType<ConnAckMessage>(messages[2]);
            Assert.True(connAck.SessionPresent);
            Assert.Equal((byte)0, connAck.ReturnCode);
            Assert.Equal(5, Assert.IsType<SubAckMessage>(messages[3]).MessageIdentifier);
            Assert.Equal(7, Assert.IsType<AckMessage>(messages[4]).MessageIdentifier);
        }

        [Fact]
        public void SplitPacketIsLeftInRemainingUntilTheRestArrives()
        {
            var bytes = EncodePublish("/ls_resp", new string('a', 200));

            // A remaining length of 210 takes two bytes (0xd2, 0x01), so two bytes end inside the
            // length field.
            var cutInLength = MqttMessageDecoder.DecodeByteMessage(bytes[..2]);
            Assert.Empty(cutInLength.Messages);
            Assert.Equal(bytes[..2], cutInLength.Remaining);

            // Packets before the cut still come back; only the cut one is held.
            var cutInBody = MqttMessageDecoder.DecodeByteMessage(Bytes(0xd0, 0).Concat(bytes[..50]).ToArray());
            Assert.IsType<PingRespMessage>(Assert.Single(cutInBody.Messages));
            Assert.Equal(bytes[..50], cutInBody.Remaining);

            var whole = MqttMessageDecoder.DecodeByteMessage(cutInBody.Remaining.Concat(bytes[50..]).ToArray());
            Assert.Equal(new string('a', 200), Assert.Single(whole.Messages).Payload.String());
            Assert.Null(whole.Remaining);
        }

        /// <summary>
        /// Cases: a reserved type; a topic length of 10 in a body of 3; QoS 1 with no room for the
        /// identifier; more than four length bytes.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 0xf0, 0 })]
        [InlineData(new byte[] { 0x30, 3, 0, 10, 0x41 })]
        [InlineData(new byte[] { 0x32, 4, 0, 2, 0x41, 0x42 })]
        [InlineData(new byte[] { 0x30, 0xff, 0xff, 0xff, 0xff, 1 })]
        public void MalformedPacketThrows(byte[] bytes)
        {
            Assert.Throws<InvalidOperationException>(() => MqttMessageDecoder.DecodeByteMessage(bytes));
        }

        [Fact]
        public void ProtocolUtilsCountWriteAndReadUtf8AndLengths()
        {
            Assert.Equal(10, MqttProtocolUtils.UTF8Length("aé€😀"));
            // A lone surrogate counts as 3 bytes, so 1 + 3 = 4.
            Assert.Equal(4, MqttProtocolUtils.UTF8Length("a\ud800"));
            // 321 = 65 + 2 * 128, so 65 | 0x80 = 0xc1, then 2.
            Assert.Equal(Bytes(0xc1, 2), MqttProtocolUtils.EncodeMultiByteInt(321));
            var decoded = MqttProtocolUtils.DecodeMultiByteInt(Bytes(9, 0xc1, 2), 1);
            Assert.Equal(321, decoded.Value);
            // Decoding starts at offset 1 and returns the offset just past the integer.
            Assert.Equal(3, decoded.Offset);

            var buffer = new byte[2 + 9];
            var written = MqttProtocolUtils.WriteString("é€😀", 9, buffer, 0).Single();
            // 11 = the 2-byte length prefix + 9 UTF-8 bytes.
            Assert.Equal(11, written.Key);
            Assert.Equal(Bytes(0, 9).Concat(Encoding.UTF8.GetBytes("é€😀")), written.Value);
            Assert.Equal("é€😀", MqttProtocolUtils.ConvertUTF8ToString(buffer, 2, 9));
            // Four bytes cut the 3-byte "€" after its first byte, which decodes as U+FFFD.
            Assert.Equal("é\uFFFD", MqttProtocolUtils.ConvertUTF8ToString(buffer, 2, 4));
            // Two bytes at offset 1 do not fit a 2-byte buffer.
            Assert.Throws<ArgumentOutOfRangeException>(() => MqttProtocolUtils.WriteUInt16BE(1, new byte[2], 1));
        }
    }
}
