using System;
using System.Collections.Generic;

namespace MototrboProtocols
{
    public enum REGISTRATION_STATUS
    {
        AVAILABLE,
        UNAVAILABLE
    }

    public delegate void OnRadioAvailableDel(UInt32 radioId);
    public delegate void OnRadioUnavailableDel(UInt32 radioId);

    /// <summary>
    /// The first header byte: bit 7 Ext, 6 Ack, 5 Pri, 4 Ctrl, bits 3-0 the PDU type.
    /// </summary>
    public class ARSHeader
    {
        public bool Ext;
        public bool Ack;
        public bool Pri;
        public bool Ctrl;
        public int PDU_Type;
    }

    /// <summary>
    /// An ARS message: a 2-byte big-endian length of the bytes after it, the header byte, then the
    /// extension header bytes while bit 7 of the previous one is set. Any payload is not kept.
    /// </summary>
    public class ARSProtocolMessage
    {
        /// <summary>
        /// Number of bytes parsed; 0 when the data is not an ARS message.
        /// </summary>
        public int Size;
        public ARSHeader Header = new ARSHeader();
        public List<byte> ExtHeaders = new List<byte>();

        public ARSProtocolMessage()
        {
        }

        public ARSProtocolMessage(byte[] data)
        {
            if (data.Length < 3 || (data[0] << 8 | data[1]) != data.Length - 2)
                return;
            byte h = data[2];
            Header.Ext = (h & 0x80) != 0;
            Header.Ack = (h & 0x40) != 0;
            Header.Pri = (h & 0x20) != 0;
            Header.Ctrl = (h & 0x10) != 0;
            Header.PDU_Type = h & 0x0F;
            int i = 3;
            bool more = Header.Ext;
            while (more)
            {
                if (i >= data.Length)
                    return;
                ExtHeaders.Add(data[i]);
                more = (data[i++] & 0x80) != 0;
            }
            Size = data.Length;
        }

        public byte[] GetBytes()
        {
            List<byte> b = new List<byte>();
            int len = 1 + ExtHeaders.Count;
            b.Add((byte)(len >> 8));
            b.Add((byte)len);
            b.Add((byte)((Header.Ext ? 0x80 : 0) | (Header.Ack ? 0x40 : 0) | (Header.Pri ? 0x20 : 0) | (Header.Ctrl ? 0x10 : 0) | (Header.PDU_Type & 0x0F)));
            b.AddRange(ExtHeaders);
            return b.ToArray();
        }
    }
}
