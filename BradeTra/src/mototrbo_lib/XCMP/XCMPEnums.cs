/*
 * Values of these enums are written as raw bytes by the XCMP request classes and compared against
 * reply bytes, so each number is part of the wire format.
 */
namespace mototrbo_lib.XCMP
{
    public enum DISPLAY_FUNCTION { UPDATE = 0 }

    public enum CHZNSEL_FUNCTION { ZONE_UP = 0x01, CHANNEL_UP = 0x03 }

    public enum PUI_TYPE { BUTTON = 0 }

    public enum PUI_STATE { PRESSED = 1 }

    public enum PUI_ID { TOP_BUTTON = 0x94, RADIO_PROG_1 = 0xA0, RADIO_PROG_2 = 0xA1, RADIO_PROG_3 = 0xA2, RADIO_PROG_4 = 0xA3 }

    public enum KEY_FUNCTION { KEY_UP = 1 }

    public enum KEY_MODE_OF_OPERATION { MODE_VOICE = 0 }

    /// <summary>
    /// MAIN_MENU is 0; XCMP_NavReq writes it as two bytes, 00 00.
    /// </summary>
    public enum NAV_MENU_LIST_OPTIONS { MAIN_MENU }

    public enum NAV_FUNCTION { ENTER_MENULIST, QUERY_LIST_ITEMS }

    public enum NAV_DISPLAY_MODE { MENU, LIST }

    /// <summary>
    /// Enums with no members can still hold any cast number; left unset, a request field of such a
    /// type sends 0.
    /// </summary>
    public enum XCMP_EMERGENCY_FUNC { }

    public enum XCMP_SHUTDOWN_OPERATION { RESET = 2 }

    public enum XCMP_SCAN_FUNC { }

    public enum XCMP_MONITOR_FUNC { }

    public enum XCMP_MONITOR_TYPE { }

    public enum XCMP_PWR_OPERATION { }

    public enum XCMP_PWR_LEVEL { }

    public enum XCMP_CALLCTRL_FUNC { }

    public enum XCMP_CALLCTRL_CALLTYPE { }

    /// <summary>
    /// Written by AddAddr as the address-type byte.
    /// </summary>
    public enum XCMP_CALLCTRL_REMOTE_ADDR_TYPE { XCMP_CALLCTRL_REMOTE_ADDR_TYPE_RADIO_DIGITAL = 1, XCMP_CALLCTRL_REMOTE_ADDR_TYPE_RADIO = 5 }

    public enum XCMP_RRCTRL_FEATURE { }

    public enum XCMP_RRCTRL_OPERTATION { }

    /// <summary>
    /// Sent as the one payload byte of XCMP_RStatusReq and matched against byte 17 of its reply.
    /// </summary>
    public enum RSTATUS_CONDITIION { SIGNALING_MODE = 13, MOTOTRBO_ID = 14 }

    public enum RSTATUS_SIGNALING_MODE { ANALOG, DIGITAL }

    public enum INDICATOR_ID { }

    public enum INDICATOR_STATE { }

    public enum TEXT_SIZE { SMALL, MEDIUM, LARGE }

    public enum TEXT_ALIGN { LEFT, CENTER, RIGHT }

    // Lines are shown in ascending region order, so TOP comes before BOTTOM.
    public enum DISPLAY_REGION { NONE, TOP, BOTTOM }
}
