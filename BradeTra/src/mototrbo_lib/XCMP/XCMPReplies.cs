/*
 * Parses XCMP replies straight from the whole received XNL packet rather than from its payload, so
 * every offset counts the 14-byte XNL header. Each subclass calls the base constructor for the
 * result byte and then reads its own fields after it; the parameterless constructors give the
 * default reply.
 */
using System;

namespace mototrbo_lib.XCMP
{
    /// <summary>
    /// An XCMP reply read from the XNL packet bytes: the opcode at offset 14, the result code at 16.
    /// The empty reply (no answer came) has the failure result 0x01.
    /// </summary>
    public class XCMP_Reply
    {
        public byte Result = 0x01;

        public XCMP_Reply() { }

        public XCMP_Reply(byte[] b)
        {
            // Throws IndexOutOfRangeException for arrays of 16 bytes or fewer.
            Result = b[16];
        }
    }

    public class XCMP_ChannelZoneSelRep : XCMP_Reply
    {
        public UInt16 Zone;
        public UInt16 Channel;

        public XCMP_ChannelZoneSelRep() { }

        // after the result: function, zone, channel
        public XCMP_ChannelZoneSelRep(byte[] b) : base(b)
        {
            // Big-endian: bytes 18-19 of 0x00, 0x03 give zone 3.
            Zone = XNLPacket.Get16(b, 18);
            Channel = XNLPacket.Get16(b, 20);
        }
    }

    public class XCMP_RStatusReply : XCMP_Reply
    {
        public uint MototrboId;
        public RSTATUS_SIGNALING_MODE SignalMode;

        // after the result: condition, then its value
        public XCMP_RStatusReply(byte[] b) : base(b)
        {
            // Only the one condition named in byte 17 is read; the other field keeps its default
            // (0 or ANALOG).
            if (b[17] == (byte)RSTATUS_CONDITIION.MOTOTRBO_ID)
                MototrboId = (uint)((b[19] << 16) | (b[20] << 8) | b[21]);
            else if (b[17] == (byte)RSTATUS_CONDITIION.SIGNALING_MODE)
                SignalMode = (RSTATUS_SIGNALING_MODE)b[18];
        }
    }

    public class XCMP_KeyRep : XCMP_Reply
    {
        public XCMP_KeyRep() { }
        public XCMP_KeyRep(byte[] b) : base(b) { }
    }

    public class XCMP_NavRep : XCMP_Reply
    {
        public XCMP_NavRep() { }
        public XCMP_NavRep(byte[] b) : base(b) { }
    }

    public class XCMP_EmergencyReply : XCMP_Reply
    {
        public XCMP_EmergencyReply() { }
        public XCMP_EmergencyReply(byte[] b) : base(b) { }
    }

    public class XCMP_ShutdwnRep : XCMP_Reply
    {
        public XCMP_ShutdwnRep() { }
        public XCMP_ShutdwnRep(byte[] b) : base(b) { }
    }

    public class XCMP_ScanRep : XCMP_Reply
    {
        public XCMP_ScanRep() { }
        public XCMP_ScanRep(byte[] b) : base(b) { }
    }

    public class XCMP_MonitorRep : XCMP_Reply
    {
        public XCMP_MonitorRep() { }
        public XCMP_MonitorRep(byte[] b) : base(b) { }
    }

    public class XCMP_PwrRep : XCMP_Reply
    {
        public XCMP_PwrRep() { }
        public XCMP_PwrRep(byte[] b) : base(b) { }
    }

    public class XCMP_CallControlRep : XCMP_Reply
    {
        public XCMP_CallControlRep() { }
        public XCMP_CallControlRep(byte[] b) : base(b) { }
    }

    public class XCMP_RRCtrlRep : XCMP_Reply
    {
        public XCMP_RRCtrlRep() { }
        public XCMP_RRCtrlRep(byte[] b) : base(b) { }
    }
}
