/*
 * Plain carrier for an outgoing MQTT message's fields, copied field by field into MqttMessage's
 * constructor; Payload keeps the body as text and converts it to UTF-8 bytes on demand when the
 * message is encoded.
 */
using System;
using System.Text;

namespace BelvoTor
{
    public class BaseMessage
    {
        public bool Duplicate { get; set; }
        public int MessageIdentifier { get; set; }
        public int MessageType  { get; set; }
        public Payload Payload { get; set; }
        public int QoS  { get; set; }
        public bool retained  { get; set; }
        public string Topic { get; set; }
    }

    public class Payload
    {
        public string payloadString { get; set; }

        public Payload(string payloadString)
        {
            this.payloadString = payloadString;
        }

        public string String()
        {
            return payloadString;
        }

        public byte[] Byte()
        {
            return Encoding.UTF8.GetBytes(payloadString);
        }
    }
}
