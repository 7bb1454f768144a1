using System.Text;

namespace mototrbo_lib
{
    /// <summary>
    /// Header-only XNL control request. The byte[] constructor is for parsing a received packet.
    /// </summary>
    class XNLPacket_DeviceAuthKeyRequest : XNLPacket
    {
        public XNLPacket_DeviceAuthKeyRequest()
            : base()
        {
            this.XNL_Protocol_id = XNL_PROTOCOL_ID.XNL_PROTO_XNL_CTRL;   // XNL
            this.XNL_Opcode = XNL_OPCODE.XNL_DEVICE_AUTH_KEY_REQUEST;    // device authentication key request
            // Zero length: this message carries no payload after the header.
            this.XNL_PayloadLength = 0;
        }

        public XNLPacket_DeviceAuthKeyRequest(byte[] s) : base(s) { }

        /// <summary>
        /// return a byte array representation of this message
        /// </summary>
        /// <returns></returns>
        public override byte[] GetBytes()
        {
            return base.GetBytes();
        }

        /// <summary>
        /// </summary>
        /// <returns>a more pretty version of the packet for printing/debugging</returns>
        public override string ToString()
        {
            string s = "XNL_DeviceAuthKeyRequest :: ";

            return base.ToString() + "\n" + s;
        }

    }
}
