/*
 * Holds one outgoing packet: its target endpoint, a payload object, an optional transaction ID and
 * whether a reply is expected. Every property is set only in the constructor, and the shorter
 * constructors chain to the full one, which defaults to no transaction ID and no reply.
 */
using System.Net;

namespace BradeTra
{
    public class SpriteSendPacket
    {
        public IPEndPoint EndPoint { get; private set; }
        public object Payload { get; private set; }
        public uint? TransactionID { get; private set; }
        public bool ExpectReply { get; private set; }

        public SpriteSendPacket(IPEndPoint endpoint, object payload)
            : this(endpoint, payload, false)
        {
        }

        public SpriteSendPacket(IPEndPoint endpoint, object payload, bool expectReply)
            : this(endpoint, payload, null, expectReply)
        {
        }

        public SpriteSendPacket(IPEndPoint endpoint, object payload, uint? transactionID, bool expectReply)
        {
            this.EndPoint = endpoint;
            this.Payload = payload;
            this.TransactionID = transactionID;
            this.ExpectReply = expectReply;
        }

        public override string ToString()
        {
            // A null TransactionID shows as empty text after "transactionID=".
            return "[endpoint=" + EndPoint + ", transactionID=" + TransactionID + ", payload=" + this.Payload + "]";
        }
    }
}
