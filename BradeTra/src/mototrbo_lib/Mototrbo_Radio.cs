/*
 * Adds XCMP radio commands on top of the inherited XNL layer. Each public method first checks
 * RadioOperationMode against what that mode permits. It then fills one XCMP request object, sends
 * it with SendXCMPPacket, and parses the bytes of any reply packet into the matching reply type.
 * Most methods returning reply objects share one convention: null means the mode forbids the
 * command, an empty reply object means no response came, and a parsed reply means one did. The
 * scan and monitor requests differ: they catch and log exceptions and never return null.
 */
using System;
using System.Text;
using XCMPFunctions=mototrbo_lib.XCMP;
using FileLogLib;

namespace mototrbo_lib
{
    /// <summary>
    /// Normal permits every command in this class. LTR permits only channel/zone, emergency, power,
    /// the status queries, programmable buttons 1 to 4 and the shutdown RESET operation.
    /// </summary>
    public enum RadioOperationMode { Normal, LTR };

    /// <summary>
    /// RadioOperationMode is read once at the start of each command, so changing it affects only
    /// calls made afterwards.
    /// </summary>
    public class Mototrbo_Radio : XNL_Layer
    {
        // default mode of operation but can be changed by outside code
        public RadioOperationMode RadioOperationMode = RadioOperationMode.Normal;


        /// <summary>
        /// The radio address string is passed unchanged to XNL_Layer; this class adds no state
        /// besides the mode field.
        /// </summary>
        public Mototrbo_Radio(string radioip)
            : base(radioip)
        { }

        /// <summary>
        /// Send a message to the radio to be displayed. This send and confirm message.
        /// </summary>
        /// <param name="func"></param>
        /// <param name="pri"></param>
        /// <param name="text"></param>
        /// <param name="timedDisplay"></param>
        /// <returns></returns>
        public bool XCMP_DisplayReq(XCMPFunctions.DISPLAY_FUNCTION func, byte pri, String text, UInt16 timedDisplay)
        {
            // Only Normal mode may show text; in LTR the method returns false without sending
            // anything.
            if (RadioOperationMode == RadioOperationMode.Normal)
            {
                XCMPFunctions.XCMP_DisplayReq req = new XCMPFunctions.XCMP_DisplayReq();
                req.Function = func;
                req.PriorityClass = pri;
                req.Text = text;
                req.TimedDisplay = timedDisplay;

                XNLPacket_XCMP resp = this.SendXCMPPacket(req);
                // True only means a reply packet arrived; its contents are not inspected.
                return resp != null;
            }

            return false;
        }

        public XCMPFunctions.XCMP_ChannelZoneSelRep XCMP_ChannelZoneReq(XCMPFunctions.CHZNSEL_FUNCTION func, UInt16 zonestep, UInt16 chanstep)
        {
            // Both defined modes pass this check, so null is returned only for a
            // RadioOperationMode value outside Normal and LTR, such as one produced by a cast.
            if (RadioOperationMode == RadioOperationMode.Normal || RadioOperationMode == RadioOperationMode.LTR)
            {
                XCMPFunctions.XCMP_ChannelZoneSelReq req = new XCMPFunctions.XCMP_ChannelZoneSelReq();
                req.Function = func;
                req.ZoneStep = zonestep;
                req.ChanStep = chanstep;

                XNLPacket_XCMP resp = this.SendXCMPPacket(req);
        
                if(resp != null)
                {
                    // The reply is parsed from the raw packet bytes and written to the console
                    // before being returned.
                    XCMPFunctions.XCMP_ChannelZoneSelRep crep = new XCMPFunctions.XCMP_ChannelZoneSelRep(resp.bytes);

                    System.Console.WriteLine("Zone/Chan Reply = "+crep.Result+"     "+crep.Zone+"/"+crep.Channel);

                    return crep;
                }

                // No response yields a default reply object rather than null, so null from this
                // method only ever means the mode check failed.
                return new XCMPFunctions.XCMP_ChannelZoneSelRep(); 
            }
            return null;
        }

        public void XCMP_PUInput(XCMPFunctions.PUI_TYPE type, XCMPFunctions.PUI_ID id, XCMPFunctions.PUI_STATE state)
        {
            // on LTR only the programmable buttons are allowed
            if ((RadioOperationMode == RadioOperationMode.Normal) ||
                ((RadioOperationMode == RadioOperationMode.LTR) &&
                 (id == XCMPFunctions.PUI_ID.RADIO_PROG_1 || id == XCMPFunctions.PUI_ID.RADIO_PROG_2
                  || id == XCMPFunctions.PUI_ID.RADIO_PROG_3 || id == XCMPFunctions.PUI_ID.RADIO_PROG_4)))
            {
                XCMPFunctions.XCMP_PUInputBrdcst req = new XCMPFunctions.XCMP_PUInputBrdcst();
                req.PUI_Source = 0x03;      // 3 only one supported
                req.PUI_Type = type;
                req.PUI_Id = id;
                // The state enum is narrowed with an unchecked cast to a single byte.
                req.PUI_State = (byte)state;
                // Any reply is discarded, so the caller gets no sign of whether the radio accepted
                // the input.
                SendXCMPPacket(req);
            }
        }

        public XCMPFunctions.XCMP_KeyRep XCMP_SendKey(XCMPFunctions.KEY_FUNCTION func)
        {
            if (RadioOperationMode == RadioOperationMode.Normal)
            {
                XCMPFunctions.XCMP_KeyReq req = new XCMPFunctions.XCMP_KeyReq();
                req.KeyFunction = func;
                // Keys are always sent in voice mode; no parameter chooses another mode.
                req.ModeOfOperation = XCMPFunctions.KEY_MODE_OF_OPERATION.MODE_VOICE;

                XNLPacket_XCMP resp = this.SendXCMPPacket(req);

                if (resp != null)
                    return new XCMPFunctions.XCMP_KeyRep(resp.bytes);

                return new XCMPFunctions.XCMP_KeyRep();
            }
            return null;
        }

        public XCMPFunctions.XCMP_NavRep XCMP_EnterMenu(XCMPFunctions.NAV_MENU_LIST_OPTIONS id)
        {
            if (RadioOperationMode == RadioOperationMode.Normal)
            {
                XCMPFunctions.XCMP_NavReq req = new XCMPFunctions.XCMP_NavReq();
                // The menu is entered in MENU display mode with a count of zero; only the item ID
                // comes from the caller.
                req.NavFunction = XCMPFunctions.NAV_FUNCTION.ENTER_MENULIST;
                req.NavDisplayMode = XCMPFunctions.NAV_DISPLAY_MODE.MENU;
                req.ItemId = id;
                req.Count =0;

                XNLPacket_XCMP resp = this.SendXCMPPacket(req);
                if (resp != null)
                    return new XCMPFunctions.XCMP_NavRep(resp.GetBytes());
                else return new XCMPFunctions.XCMP_NavRep(); 
            }
            return null;
        }

        public XCMPFunctions.XCMP_NavRep XCMP_QueryItemsInList(XCMPFunctions.NAV_MENU_LIST_OPTIONS id, XCMPFunctions.NAV_DISPLAY_MODE displayMode)
        {
            if (RadioOperationMode == RadioOperationMode.Normal)
            {
                // The reply to entering the menu is discarded, so the list query is sent even if
                // that step got no response.
                this.XCMP_EnterMenu(id);    // first enter this menu

                XCMPFunctions.XCMP_NavReq req = new XCMPFunctions.XCMP_NavReq();
                req.NavFunction = XCMPFunctions.NAV_FUNCTION.QUERY_LIST_ITEMS;
                req.NavDisplayMode = XCMPFunctions.NAV_DISPLAY_MODE.LIST;   // doesn't matter for this request
                req.ItemId = XCMPFunctions.NAV_MENU_LIST_OPTIONS.MAIN_MENU; // doesn't matter for this request, 
                req.Count = 3;   // doesn't matter for this request, should be all items

                XNLPacket_XCMP resp = this.SendXCMPPacket(req);
                if (resp != null)
                    return new XCMPFunctions.XCMP_NavRep(resp.GetBytes());
                else return new XCMPFunctions.XCMP_NavRep();
            }
            return null;
        }

        public XCMPFunctions.XCMP_EmergencyReply XCMP_EmergencyReq(XCMPFunctions.XCMP_EMERGENCY_FUNC func, UInt16 options)
        {
            if (RadioOperationMode == RadioOperationMode.Normal || RadioOperationMode==RadioOperationMode.LTR)
            {
                XCMPFunctions.XCMP_EmergencyReq req = new XCMPFunctions.XCMP_EmergencyReq();
                req.Func = func;
                req.Options = options;

                XNLPacket_XCMP resp = this.SendXCMPPacket(req);

                if (resp != null)
                    return new XCMPFunctions.XCMP_EmergencyReply(resp.GetBytes());

                return new XCMPFunctions.XCMP_EmergencyReply(); 
            }
            return null;
        }

        public XCMPFunctions.XCMP_ShutdwnRep XCMP_ShutdwnReq(XCMPFunctions.XCMP_SHUTDOWN_OPERATION op)
        {
            // Only the reset command is allowed on LTR
            if (RadioOperationMode == RadioOperationMode.Normal ||
               ((RadioOperationMode == RadioOperationMode.LTR) && op == XCMPFunctions.XCMP_SHUTDOWN_OPERATION.RESET))
            {
                XCMPFunctions.XCMP_ShutdwnReq req = new XCMPFunctions.XCMP_ShutdwnReq();
                req.operation = op;

                XNLPacket_XCMP resp = this.SendXCMPPacket(req);

                if (resp != null)
                    return new XCMPFunctions.XCMP_ShutdwnRep(resp.bytes);

                return new XCMPFunctions.XCMP_ShutdwnRep(); 
            }

            return null;
        }

        public XCMPFunctions.XCMP_ScanRep XCMP_ScanReq(XCMPFunctions.XCMP_SCAN_FUNC func)
        {
            // Any exception from building, sending or parsing is logged by method name only and
            // swallowed. The method then falls through to an empty reply, as it also does in LTR
            // mode or when nothing comes back.
            try
            {
                if (RadioOperationMode == RadioOperationMode.Normal)
                {
                    XCMPFunctions.XCMP_ScanReq req = new XCMPFunctions.XCMP_ScanReq();
                    req.func = func;

                    XNLPacket_XCMP resp = this.SendXCMPPacket(req);

                    if (resp != null)
                    {

                        return new XCMPFunctions.XCMP_ScanRep(resp.bytes);
                    }

                }
            }
            catch (Exception){ FileLog.Error("XCMP_ScanReq"); }
            return new XCMPFunctions.XCMP_ScanRep();
        }
        public XCMPFunctions.XCMP_MonitorRep XCMP_MonitorReq(XCMPFunctions.XCMP_MONITOR_FUNC func, XCMPFunctions.XCMP_MONITOR_TYPE type)
        {
            try
            {
                if (RadioOperationMode == RadioOperationMode.Normal)
                {
                    XCMPFunctions.XCMP_MonitorReq req = new XCMPFunctions.XCMP_MonitorReq();
                    req.func = func;
                    req.type = type;

                    XNLPacket_XCMP resp = this.SendXCMPPacket(req);

                    if (resp != null)
                    {
                        return new XCMPFunctions.XCMP_MonitorRep(resp.bytes);
                    }
                }
            }
            catch (Exception){ FileLog.Error("XCMP_MonitorReq"); }
            // As with the scan request, LTR mode, a missing response and a caught exception all
            // end here with an empty reply.
            return new XCMPFunctions.XCMP_MonitorRep();
        }

        public XCMPFunctions.XCMP_PwrRep XCMP_PwrReq(XCMPFunctions.XCMP_PWR_OPERATION op, XCMPFunctions.XCMP_PWR_LEVEL lvl)
        {
            if(RadioOperationMode == RadioOperationMode.Normal || RadioOperationMode==RadioOperationMode.LTR)
            {
                XCMPFunctions.XCMP_PwrReq req = new XCMPFunctions.XCMP_PwrReq();
                req.operation = op;
                req.level = lvl;

                XNLPacket_XCMP resp = this.SendXCMPPacket(req);

                if (resp != null)
                    return new XCMPFunctions.XCMP_PwrRep(resp.bytes);

                return new XCMPFunctions.XCMP_PwrRep();
            }

            return null;
        }

        public XCMPFunctions.XCMP_CallControlRep XCMP_CallControlReq(XCMPFunctions.XCMP_CALLCTRL_FUNC func, 
            XCMPFunctions.XCMP_CALLCTRL_CALLTYPE type, XCMPFunctions.XCMP_CALLCTRL_REMOTE_ADDR_TYPE addrtype, 
            uint addr, uint groupId)
        {
            if (RadioOperationMode == RadioOperationMode.Normal)
            {
                // The request is logged before it is sent, so the log holds every attempt whether
                // or not the radio answers.
                FileLog.Debug("Tx XCMP_CallControlReq: " + func + ", " + type + ", " + addrtype + ", " + addr + ", " + groupId);
                XCMPFunctions.XCMP_CallControlReq req = new XCMPFunctions.XCMP_CallControlReq();
                req.Func = func;
                req.CallType = type;

                req.remoteAddr.AddrType = addrtype;
                // The address size is fixed at 3 for every request, whatever addrtype is given.
                req.remoteAddr.AddrSize = 3;
                req.remoteAddr.Addr = addr;

                // A groupId of 0 means no group, and an empty array is sent. Any other value is
                // sent as a single-entry list; for example, 5 gives { 5 }.
                if (groupId == 0)
                {
                    req.GroupIds = new uint[0] { };
                }
                else
                {
                    req.GroupIds = new uint[1] { groupId };
                }

                XNLPacket_XCMP resp = this.SendXCMPPacket(req);

                if (resp != null)
                    return new XCMPFunctions.XCMP_CallControlRep(resp.bytes);
                
                return new XCMPFunctions.XCMP_CallControlRep();
            }

            return null;
        }

        public XCMPFunctions.XCMP_RRCtrlRep XCMP_RRCtrlReq(XCMPFunctions.XCMP_RRCTRL_FEATURE feature, XCMPFunctions.XCMP_RRCTRL_OPERTATION operation,
            XCMPFunctions.XCMP_CALLCTRL_REMOTE_ADDR_TYPE addrtype, uint addr)
        {
            if (RadioOperationMode == RadioOperationMode.Normal)
            {
                XCMPFunctions.XCMP_RRCtrlReq req = new XCMPFunctions.XCMP_RRCtrlReq();
                req.feature = feature;
                req.operation = operation;

                req.remoteAddr.AddrType = addrtype;
                // The remote address is filled exactly as in XCMP_CallControlReq, with the same
                // fixed size of 3.
                req.remoteAddr.AddrSize = 3;
                req.remoteAddr.Addr = addr;

                XNLPacket_XCMP resp = this.SendXCMPPacket(req);

                if (resp != null)
                    return new XCMPFunctions.XCMP_RRCtrlRep(resp.bytes);

                return new XCMPFunctions.XCMP_RRCtrlRep();
            }

            return null;
        }

        public uint GetMototrboId()
        {
            if (RadioOperationMode == RadioOperationMode.Normal || RadioOperationMode == RadioOperationMode.LTR)
            {
                XCMPFunctions.XCMP_RStatusReq req = new XCMPFunctions.XCMP_RStatusReq();
                req.Condition = XCMPFunctions.RSTATUS_CONDITIION.MOTOTRBO_ID;

                XNLPacket_XCMP resp = this.SendXCMPPacket(req);

                if (resp != null)
                {
                    XCMPFunctions.XCMP_RStatusReply rr = new XCMPFunctions.XCMP_RStatusReply(resp.bytes);

                    return rr.MototrboId;
                }
            }

            // Zero covers both a missing reply and a mode outside Normal and LTR, so callers
            // cannot tell these apart from a reply whose ID field is 0.
            return 0;
        }

        /// <summary>
        /// Returns null both when no reply arrives and for a mode outside Normal and LTR; otherwise
        /// returns the signaling mode parsed from the status reply.
        /// </summary>
        public XCMPFunctions.RSTATUS_SIGNALING_MODE? GetMototrboSignalingMode()
        {
            if (RadioOperationMode == RadioOperationMode.Normal || RadioOperationMode == RadioOperationMode.LTR)
            {
                // This is the same status request as GetMototrboId with a different condition, so
                // each query is a separate round trip to the radio.
                XCMPFunctions.XCMP_RStatusReq req = new XCMPFunctions.XCMP_RStatusReq();
                req.Condition = XCMPFunctions.RSTATUS_CONDITIION.SIGNALING_MODE;

                XNLPacket_XCMP resp = this.SendXCMPPacket(req);

                if (resp != null)
                {
                    XCMPFunctions.XCMP_RStatusReply rr = new XCMPFunctions.XCMP_RStatusReply(resp.bytes);

                    return rr.SignalMode;
                }
            }

            return null;
        }
    }
}
