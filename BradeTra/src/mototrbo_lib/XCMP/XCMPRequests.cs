/*
 * Builds XCMP request bytes. GetBytes starts a fresh list, writes the 2-byte opcode, then calls
 * the subclass's WritePayload, which appends its fields with Add and AddAddr in wire order. All
 * multi-byte values are big-endian and each enum is written as its number, so the field order and
 * sizes in each WritePayload define the message. The result is only the XCMP part, with no XNL
 * header added.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace mototrbo_lib.XCMP
{
    /// <summary>
    /// An XCMP request: the opcode, then the payload its class writes.
    /// </summary>
    public abstract class XCMP_Request
    {
        public readonly UInt16 Opcode;
        /// <summary>
        /// Null until GetBytes runs, so Add and AddAddr work only inside a WritePayload called from
        /// GetBytes.
        /// </summary>
        private List<byte> data;

        protected XCMP_Request(UInt16 opcode)
        {
            Opcode = opcode;
        }

        protected abstract void WritePayload();

        /// <summary>
        /// Writes the low size bytes of v, most significant first, and drops higher bits, so
        /// Add(0x040D, 2) gives 04 0D and Add(0x1FF) gives FF.
        /// </summary>
        protected void Add(long v, int size = 1)
        {
            for (int i = size - 1; i >= 0; i--)
                data.Add((byte)(v >> (8 * i)));
        }

        /// <summary>
        /// Address type byte, size byte, then Addr in that many bytes: type 1, size 3, Addr
        /// 0x0012AB gives 01 03 00 12 AB.
        /// </summary>
        protected void AddAddr(XCMP_RemoteAddress a)
        {
            Add((long)a.AddrType);
            Add(a.AddrSize);
            Add(a.Addr, a.AddrSize);
        }

        public byte[] GetBytes()
        {
            // A new list each call, so GetBytes can be called repeatedly without bytes piling up.
            data = new List<byte>();
            Add(Opcode, 2);
            WritePayload();
            return data.ToArray();
        }
    }

    public class XCMP_RemoteAddress
    {
        public XCMP_CALLCTRL_REMOTE_ADDR_TYPE AddrType;
        public byte AddrSize;
        public uint Addr;
    }

    public class XCMP_DisplayReq : XCMP_Request
    {
        public DISPLAY_FUNCTION Function;
        public byte PriorityClass;
        public string Text;
        public UInt16 TimedDisplay;

        public XCMP_DisplayReq() : base(0x0401) { }

        protected override void WritePayload()
        {
            // Code page 28591 is ISO-8859-1, one byte per character, so the length written below
            // counts both bytes and characters; Text must not be null.
            byte[] t = Encoding.GetEncoding(28591).GetBytes(Text);
            Add((long)Function);
            Add(0xFF);              // no token
            Add(0x01);              // all displays, primary region
            Add(TimedDisplay, 2);
            Add(PriorityClass);
            Add(0);                 // ISO-8859-1 text
            // For Text "Hi" the payload ends 00 02 48 69.
            Add(t.Length, 2);
            foreach (byte b in t)
                Add(b);
        }
    }

    public class XCMP_ChannelZoneSelReq : XCMP_Request
    {
        public CHZNSEL_FUNCTION Function;
        public UInt16 ZoneStep;
        public UInt16 ChanStep;

        public XCMP_ChannelZoneSelReq() : base(0x040D) { }

        protected override void WritePayload()
        {
            Add((long)Function);
            // Steps are two bytes each; Function ZONE_UP with ZoneStep 1 and ChanStep 0 gives
            // payload 01 00 01 00 00.
            Add(ZoneStep, 2);
            Add(ChanStep, 2);
        }
    }

    public class XCMP_PUInputBrdcst : XCMP_Request
    {
        public byte PUI_Source;
        public PUI_TYPE PUI_Type;
        public PUI_ID PUI_Id;
        public byte PUI_State;

        public XCMP_PUInputBrdcst() : base(0xB405) { }

        protected override void WritePayload()
        {
            Add(PUI_Source);
            Add((long)PUI_Type);
            // Two bytes: TOP_BUTTON goes out as 00 94.
            Add((long)PUI_Id, 2);
            Add(PUI_State);
        }
    }

    public class XCMP_KeyReq : XCMP_Request
    {
        public KEY_FUNCTION KeyFunction;
        public KEY_MODE_OF_OPERATION ModeOfOperation;

        public XCMP_KeyReq() : base(0x0415) { }

        protected override void WritePayload()
        {
            Add((long)KeyFunction);
            Add((long)ModeOfOperation);
        }
    }

    public class XCMP_NavReq : XCMP_Request
    {
        public NAV_FUNCTION NavFunction;
        public NAV_DISPLAY_MODE NavDisplayMode;
        public NAV_MENU_LIST_OPTIONS ItemId;
        public byte Count;

        public XCMP_NavReq() : base(0x041F) { }

        protected override void WritePayload()
        {
            // For ENTER_MENULIST, MENU, MAIN_MENU and Count 5, the whole request is 04 1F 00 00 00
            // 00 05.
            Add((long)NavFunction);
            Add((long)NavDisplayMode);
            Add((long)ItemId, 2);
            Add(Count);
        }
    }

    public class XCMP_EmergencyReq : XCMP_Request
    {
        public XCMP_EMERGENCY_FUNC Func;
        public UInt16 Options;

        public XCMP_EmergencyReq() : base(0x0413) { }

        protected override void WritePayload()
        {
            Add((long)Func);
            Add(Options, 2);
        }
    }

    public class XCMP_ShutdwnReq : XCMP_Request
    {
        public XCMP_SHUTDOWN_OPERATION operation;

        public XCMP_ShutdwnReq() : base(0x040A) { }

        protected override void WritePayload()
        {
            Add((long)operation);
        }
    }

    public class XCMP_ScanReq : XCMP_Request
    {
        public XCMP_SCAN_FUNC func;

        public XCMP_ScanReq() : base(0x040F) { }

        protected override void WritePayload()
        {
            Add((long)func);
        }
    }

    public class XCMP_MonitorReq : XCMP_Request
    {
        public XCMP_MONITOR_FUNC func;
        public XCMP_MONITOR_TYPE type;

        public XCMP_MonitorReq() : base(0x040C) { }

        protected override void WritePayload()
        {
            Add((long)func);
            Add((long)type);
        }
    }

    public class XCMP_PwrReq : XCMP_Request
    {
        public XCMP_PWR_OPERATION operation;
        public XCMP_PWR_LEVEL level;

        public XCMP_PwrReq() : base(0x0408) { }

        protected override void WritePayload()
        {
            Add((long)operation);
            Add((long)level);
        }
    }

    public class XCMP_CallControlReq : XCMP_Request
    {
        public XCMP_CALLCTRL_FUNC Func;
        public XCMP_CALLCTRL_CALLTYPE CallType;
        /// <summary>
        /// Created with the request so AddAddr always has an object; left unset, it writes type 0,
        /// size 0 and no address bytes.
        /// </summary>
        public XCMP_RemoteAddress remoteAddr = new XCMP_RemoteAddress();
        public uint[] GroupIds;

        public XCMP_CallControlReq() : base(0x041E) { }

        protected override void WritePayload()
        {
            Add((long)Func);
            Add((long)CallType);
            AddAddr(remoteAddr);
            // Each group id takes three bytes; an empty array adds none and a null one throws.
            foreach (uint g in GroupIds)
                Add(g, 3);
        }
    }

    public class XCMP_RRCtrlReq : XCMP_Request
    {
        public XCMP_RRCTRL_FEATURE feature;
        public XCMP_RRCTRL_OPERTATION operation;
        public XCMP_RemoteAddress remoteAddr = new XCMP_RemoteAddress();

        public XCMP_RRCtrlReq() : base(0x041C) { }

        protected override void WritePayload()
        {
            Add((long)feature);
            Add((long)operation);
            AddAddr(remoteAddr);
        }
    }

    public class XCMP_RStatusReq : XCMP_Request
    {
        public RSTATUS_CONDITIION Condition;

        /// <summary>
        /// Opcode 0x000E is written as 00 0E; with MOTOTRBO_ID the whole request is 00 0E 0E.
        /// </summary>
        public XCMP_RStatusReq() : base(0x000E) { }

        protected override void WritePayload()
        {
            Add((long)Condition);
        }
    }
}
