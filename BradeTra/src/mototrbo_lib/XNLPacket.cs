/*
 * Reads and writes XNL frames with fixed big-endian fields. The byte constructor decodes the
 * 14-byte header and copies out the payload, and GetBytes rebuilds a frame from the fields. Get16
 * and Put16 are the shared big-endian helpers, also used by the XCMP reply classes.
 */
using System;

namespace mototrbo_lib
{
    public enum XNL_PROTOCOL_ID { XNL_PROTO_XNL_CTRL = 0, XNL_PROTO_XCMP = 1 }

    public enum XNL_OPCODE
    {
        XNL_DEVICE_AUTH_KEY_REQUEST = 0x04,
        XNL_DEVICE_CONN_REQUEST = 0x06,
        XNL_DATA_MSG = 0x0B,
        XNL_DATA_MSG_ACK = 0x0C
    }

    /// <summary>
    /// XNL frame: length, opcode, protocol id, flags, destination, source, transaction id,
    /// payload length (all big-endian), then the payload.
    /// </summary>
    public class XNLPacket
    {
        public XNL_OPCODE XNL_Opcode;
        public XNL_PROTOCOL_ID XNL_Protocol_id;
        public byte XNL_Flags;
        public UInt16 XNL_Dst;
        public UInt16 XNL_Src;
        public UInt16 XNL_TransactionId;
        public int XNL_PayloadLength;
        public byte[] XNL_Payload = new byte[0];
        // the received packet, when parsed from bytes
        public byte[] bytes;

        public XNLPacket()
        {
        }

        /// <summary>
        /// Needs at least 14 + payload-length bytes or Array.Copy throws; the length field at
        /// offset 0 is not read.
        /// </summary>
        public XNLPacket(byte[] s)
        {
            bytes = s;
            XNL_Opcode = (XNL_OPCODE)Get16(s, 2);
            XNL_Protocol_id = (XNL_PROTOCOL_ID)s[4];
            XNL_Flags = s[5];
            XNL_Dst = Get16(s, 6);
            XNL_Src = Get16(s, 8);
            XNL_TransactionId = Get16(s, 10);
            XNL_PayloadLength = Get16(s, 12);
            XNL_Payload = new byte[XNL_PayloadLength];
            Array.Copy(s, 14, XNL_Payload, 0, XNL_PayloadLength);
        }

        public virtual byte[] GetBytes()
        {
            // The length field counts the 12 bytes after it plus the payload: a 3-byte payload
            // gives a 17-byte frame with 00 0F at offset 0.
            byte[] b = new byte[14 + XNL_PayloadLength];
            Put16(b, 0, 12 + XNL_PayloadLength);
            Put16(b, 2, (int)XNL_Opcode);
            b[4] = (byte)XNL_Protocol_id;
            b[5] = XNL_Flags;
            Put16(b, 6, XNL_Dst);
            Put16(b, 8, XNL_Src);
            Put16(b, 10, XNL_TransactionId);
            Put16(b, 12, XNL_PayloadLength);
            // XNL_Payload must hold at least XNL_PayloadLength bytes, or Array.Copy throws.
            Array.Copy(XNL_Payload, 0, b, 14, XNL_PayloadLength);
            return b;
        }

        public static UInt16 Get16(byte[] b, int i)
        {
            return (UInt16)((b[i] << 8) | b[i + 1]);
        }

        /// <summary>
        /// Keeps only the low 16 bits of v; 0x1040D is written as 04 0D.
        /// </summary>
        public static void Put16(byte[] b, int i, int v)
        {
            b[i] = (byte)(v >> 8);
            b[i + 1] = (byte)v;
        }
    }

    /// <summary>
    /// An XNL data message carrying an XCMP message; the XCMP opcode is at offset 14.
    /// </summary>
    public class XNLPacket_XCMP : XNLPacket
    {
        public XNLPacket_XCMP(byte[] s) : base(s) { }
    }
}
