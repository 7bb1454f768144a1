using System;

namespace TurboVUi
{
    /// <summary>
    /// Normal is G.711 mu-law.
    /// </summary>
    public enum AudioFormatCompression { None, Normal }

    public enum LICENSE_TYPE { CAPTIVE_HOST }

    /// <summary>
    /// IGNORE is the default: no answer to a login yet.
    /// </summary>
    public enum LOGIN_REPLY { IGNORE, SUCCESS, ALREADY_LOGGED_IN }

    public enum CALL_DIRECTION { IDLE, RECEIVE, TRANSMIT }

    public enum CHANNEL_TYPE { INVALID, ANALOG, DIGITAL }

    public enum SERVER_REPLY { SUCCESS }

    public enum AUDIO_DIRECTION { TRANSMIT, CLIENT_LOOPBACK, CLIENT_TO_SERVER }

    public enum AudioStreamType { ClientToServer, Duplex }

    public enum FILESTREAMERSTATE { STOPPED, PLAYING }

    public enum TextSize { SMALL, MEDIUM, LARGE }

    public enum TextAlign { LEFT, CENTER, RIGHT }

    [Flags]
    public enum RadioDisplayStyleFlagsMsgEnum { FONT_BOLD = 1, INVERTED = 2 }
}
