/*
 * Each class is a plain [Serializable] record with public fields and no behaviour beyond its
 * constructor, so DataUtil's BinaryFormatter can write and read it whole. Constructors only copy
 * their arguments. Fields a constructor does not take keep their defaults: 0, false, null or the
 * first enum member. Several families share a key field: the audio stream messages all carry an
 * AudioID, the ping messages an id, and the text send and acknowledge messages a tmsid. Classes
 * with no fields carry their meaning in their type alone.
 */
using System;
using mototrbo_lib.XCMP;

// The messages between the client and the gateway, sent whole over the gateway connection.
namespace TurboVUi
{
    /// <summary>
    /// This message has no fields: sending an instance conveys only its type.
    /// </summary>
    [Serializable]
    public class ServerConnectMsg
    {
    }

    [Serializable]
    public class LoginRequest
    {
        public LICENSE_TYPE licenseType;
        /// <summary>
        /// The constructor takes mac after ips, not in the order of this field list, so positional
        /// calls must follow the constructor's order.
        /// </summary>
        public string user, pass, winUser, machine, mac;
        public string[] ips;
        public int major, minor;
        /// <summary>
        /// The constructor does not set these three fields. receiveAudioCompression starts as None,
        /// patchId as 0 and lastUserLogin as null until the caller assigns them.
        /// </summary>
        public AudioFormatCompression receiveAudioCompression;
        public ulong patchId;
        public User lastUserLogin;

        public LoginRequest(LICENSE_TYPE licenseType, string user, string pass, string winUser, string machine, string[] ips, string mac, int major, int minor)
        {
            this.licenseType = licenseType;
            this.user = user;
            this.pass = pass;
            this.winUser = winUser;
            this.machine = machine;
            this.ips = ips;
            this.mac = mac;
            this.major = major;
            this.minor = minor;
        }
    }

    [Serializable]
    public class LoginReply
    {
        public LOGIN_REPLY response;
        public User user;
        public UserAccount account;
        /// <summary>
        /// The gateway's version is three separate ints, while LoginRequest sends only major and
        /// minor.
        /// </summary>
        public int serverMajorVersion, serverMinorVersion, serverBuildVersion;
    }

    [Serializable]
    public class ServerReplyMsg
    {
        public SERVER_REPLY reply;
    }

    [Serializable]
    public class ServerUpgradeMsg
    {
        public bool beginTransfer;
        /// <summary>
        /// A uint, so the stated size is at most 4,294,967,295 bytes.
        /// </summary>
        public uint fileSize;
        public string adminPass, runParams;
        public byte[] data;
    }

    [Serializable]
    public class RequestToSendAudioMsg
    {
        public AUDIO_DIRECTION audioDir;
        public User toUser;
        public AudioID aid;

        public RequestToSendAudioMsg(AUDIO_DIRECTION audioDir, User toUser, AudioID aid)
        {
            this.audioDir = audioDir;
            this.toUser = toUser;
            this.aid = aid;
        }
    }

    [Serializable]
    public class RequestToSendAudioReplyMsg
    {
        /// <summary>
        /// The reply carries the same three fields as the request, plus success and reason.
        /// </summary>
        public bool success;
        /// <summary>
        /// reason is a plain int; no enum in these types gives its values.
        /// </summary>
        public int reason;
        public AUDIO_DIRECTION audioDir;
        public User toUser;
        public AudioID aid;

        public RequestToSendAudioReplyMsg(bool success, int reason, AUDIO_DIRECTION audioDir, User toUser, AudioID aid)
        {
            this.success = success;
            this.reason = reason;
            this.audioDir = audioDir;
            this.toUser = toUser;
            this.aid = aid;
        }
    }

    [Serializable]
    public class AudioStreamBeginMsg
    {
        /// <summary>
        /// AudioStreamDataMsg and AudioStreamEndMsg carry an AudioID too. Because AudioID compares
        /// by value, separately deserialized copies of one id are equal and hash alike.
        /// </summary>
        public AudioID aid;
        public PCMAudioFormat audioFormat;
        public AudioStreamType streamType;
        public User toUser, fromUser;
        public int priority;
        public byte crossMuteId;

        public AudioStreamBeginMsg(AudioID aid, PCMAudioFormat audioFormat, AudioStreamType streamType, User toUser, User fromUser, int priority, byte crossMuteId)
        {
            this.aid = aid;
            this.audioFormat = audioFormat;
            this.streamType = streamType;
            this.toUser = toUser;
            this.fromUser = fromUser;
            this.priority = priority;
            this.crossMuteId = crossMuteId;
        }
    }

    [Serializable]
    public class AudioStreamDataMsg
    {
        public AudioID aid;
        /// <summary>
        /// A ushort, holding 0 to 65535; incrementing past 65535 and casting back to ushort wraps
        /// to 0.
        /// </summary>
        public ushort idx;
        public byte[] data;

        public AudioStreamDataMsg(AudioID aid, ushort idx, byte[] data)
        {
            this.aid = aid;
            this.idx = idx;
            this.data = data;
        }
    }

    [Serializable]
    public class AudioStreamEndMsg
    {
        public AudioID aid;

        public AudioStreamEndMsg(AudioID aid)
        {
            this.aid = aid;
        }
    }

    [Serializable]
    public class PCUserExAvailableMsg
    {
        public PCUserEx[] users;
    }

    [Serializable]
    public class UserStatusChangeMsg
    {
        public UserAvailabilityStruct[] status;
        public bool isDataCurrent;
    }

    /// <summary>
    /// UserAvailabilityStructV2 adds no fields to UserAvailabilityStruct, so this message differs
    /// from UserStatusChangeMsg only in its types.
    /// </summary>
    [Serializable]
    public class UserStatusChangeMsgV2
    {
        public UserAvailabilityStructV2[] status;
        public bool isDataCurrent;
    }

    [Serializable]
    public class RadioStateChangeMsg
    {
        public bool connected;
    }

    /// <summary>
    /// One line of the radio's display (version 1 display messages).
    /// </summary>
    [Serializable]
    public class RadioDisplayMsg
    {
        public DISPLAY_REGION region;
        public DateTime timestamp;
        /// <summary>
        /// There are two bools here, while the version 2 style packs the same two choices into
        /// RadioDisplayStyleFlagsMsgEnum.
        /// </summary>
        public bool FontBold, Inverted;
        /// <summary>
        /// TEXT_SIZE and TEXT_ALIGN are different types from the TextSize and TextAlign in Enums.cs
        /// that RadioDisplayStyleMsg uses. A value moves between them only by an explicit
        /// conversion.
        /// </summary>
        public TEXT_SIZE FontSize;
        public TEXT_ALIGN FontAlign;
        public string PlainText;
    }

    [Serializable]
    public class RadioDisplay2Msg
    {
        /// <summary>
        /// Each entry is one display line with its own text and style.
        /// </summary>
        public RadioDisplayLineMsg[] lines;
    }

    [Serializable]
    public class RadioDisplayLineMsg
    {
        public string text;
        public RadioDisplayStyleMsg style;

        public RadioDisplayLineMsg(string text, RadioDisplayStyleMsg style)
        {
            this.text = text;
            this.style = style;
        }
    }

    [Serializable]
    public class RadioDisplayStyleMsg
    {
        public TextSize size;
        public TextAlign align;
        /// <summary>
        /// This is a [Flags] set: FONT_BOLD | INVERTED is 3, both on. 0 means neither flag,
        /// although the enum names no 0 member.
        /// </summary>
        public RadioDisplayStyleFlagsMsgEnum flags;

        public RadioDisplayStyleMsg(TextSize size, TextAlign align, RadioDisplayStyleFlagsMsgEnum flags)
        {
            this.size = size;
            this.align = align;
            this.flags = flags;
        }
    }

    [Serializable]
    public class CallStatusChangeMsg
    {
        public CALL_DIRECTION dir;
        public User toUser, fromUser;
        public uint group;
        public byte priority;
    }

    [Serializable]
    public class IndicatorUpdateMsg
    {
        public INDICATOR_ID ind_id;
        public INDICATOR_STATE state;
    }

    [Serializable]
    public class IndicatorsUpdateMsg
    {
        public INDICATOR_ID[] ind_id;
        public INDICATOR_STATE[] state;
    }

    [Serializable]
    public class CallAlertMsg
    {
        public User user;

        public CallAlertMsg(User user)
        {
            this.user = user;
        }
    }

    [Serializable]
    public class CallAlertReplyMsg
    {
        public bool success;
    }

    [Serializable]
    public class ExitCallAlertMsg
    {
    }

    [Serializable]
    public class SendTextMsg
    {
        public User user;
        public string text;

        public SendTextMsg(User user, string text)
        {
            this.user = user;
            this.text = text;
        }
    }

    [Serializable]
    public class ReceiveTextMsg
    {
        public User user;
        public string text;
        public DateTime dateTime;
    }

    [Serializable]
    public class OnSendTextMsg
    {
        public User fromUser, toUser;
        /// <summary>
        /// AckTextMsg has a ushort tmsid of the same kind, its only field besides success.
        /// </summary>
        public ushort tmsid;
        public string text;
        public DateTime dateTime;
    }

    [Serializable]
    public class AckTextMsg
    {
        public ushort tmsid;
        public bool success;
    }

    /// <summary>
    /// ScanStateMsg, MonitorStateMsg and EmergencyStateMsg have the same shape, one bool set by the
    /// constructor; only the type says which setting it is.
    /// </summary>
    [Serializable]
    public class ScanStateMsg
    {
        public bool enabled;

        public ScanStateMsg(bool enabled)
        {
            this.enabled = enabled;
        }
    }

    [Serializable]
    public class MonitorStateMsg
    {
        public bool enabled;

        public MonitorStateMsg(bool enabled)
        {
            this.enabled = enabled;
        }
    }

    [Serializable]
    public class EmergencyStateMsg
    {
        public bool enabled;

        public EmergencyStateMsg(bool enabled)
        {
            this.enabled = enabled;
        }
    }

    [Serializable]
    public class SendEmergencyMsg
    {
        public ushort RevertZone, RevertChan, ReturnZone, ReturnChan;
        public int EmergencyTimeMs;
    }

    [Serializable]
    public class EmergencyReceiveMsg
    {
        public User user;
    }

    [Serializable]
    public class ChannelZoneStateMsg
    {
        /// <summary>
        /// The constructor takes chan before zone.
        /// </summary>
        public ushort chan, zone;

        public ChannelZoneStateMsg(ushort chan, ushort zone)
        {
            this.chan = chan;
            this.zone = zone;
        }
    }

    [Serializable]
    public class ChannelZoneNameUpdateMsg
    {
        /// <summary>
        /// Each Zone holds its name and a Channel array, and each channel has a name and a
        /// CHANNEL_TYPE.
        /// </summary>
        public Zone[] zones;
    }

    [Serializable]
    public class PwrStateMsg
    {
        /// <summary>
        /// The same values as XCMP_PWR_LEVEL.
        /// </summary>
        public enum PWR_LEVEL { LOW = 0, HIGH = 3 }

        public PWR_LEVEL level;

        public PwrStateMsg(XCMP_PWR_LEVEL level)
        {
            // This is a plain enum cast, so it never rejects a value: a level without a name in
            // PWR_LEVEL, such as 1, is kept as the number 1.
            this.level = (PWR_LEVEL)level;
        }
    }

    [Serializable]
    public class PressButtonMsg
    {
        public PUI_ID id;
        public PUI_STATE state;

        public PressButtonMsg(PUI_ID id, PUI_STATE state)
        {
            this.id = id;
            this.state = state;
        }
    }

    [Serializable]
    public class EnterMenuMsg
    {
        public NAV_MENU_LIST_OPTIONS menu;

        public EnterMenuMsg(NAV_MENU_LIST_OPTIONS menu)
        {
            this.menu = menu;
        }
    }

    [Serializable]
    public class RestartRadioMsg
    {
    }

    [Serializable]
    public class RebootGatewayMsg
    {
    }

    /// <summary>
    /// Base of the requests about one radio or client.
    /// </summary>
    [Serializable]
    public class UserRequestMsg
    {
        /// <summary>
        /// The derived request classes add no fields and only pass user up. The type names the
        /// action, and user names the radio or client it is about.
        /// </summary>
        public User user;

        public UserRequestMsg(User user)
        {
            this.user = user;
        }
    }

    [Serializable]
    public class EnableRadioMsg : UserRequestMsg
    {
        public EnableRadioMsg(User user) : base(user) { }
    }

    [Serializable]
    public class DisableRadioMsg : UserRequestMsg
    {
        public DisableRadioMsg(User user) : base(user) { }
    }

    [Serializable]
    public class RemoteMonitorRadioMsg : UserRequestMsg
    {
        public RemoteMonitorRadioMsg(User user) : base(user) { }
    }

    [Serializable]
    public class RemoteCheckRadioMsg : UserRequestMsg
    {
        public RemoteCheckRadioMsg(User user) : base(user) { }
    }

    [Serializable]
    public class DisconnectClientMsg : UserRequestMsg
    {
        public DisconnectClientMsg(User user) : base(user) { }
    }

    [Serializable]
    public class ImmediateLocationRequestMsg : UserRequestMsg
    {
        public ImmediateLocationRequestMsg(User user) : base(user) { }
    }

    [Serializable]
    public class RemoteCheckRadioResponseMsg
    {
        public User user;
        public bool success;
    }

    [Serializable]
    public class ImmediateLocationResponseMsg
    {
        public User user;
        public bool success;
        /// <summary>
        /// These are floats, like the matching fields of InternalGatewaySubscriberStatus.
        /// </summary>
        public float latitude, longitude, speed;
    }

    [Serializable]
    public class RemoveHistoryEventMsg
    {
        /// <summary>
        /// This holds the whole GWHistoryEvent object. BinaryFormatter sends its fields, including
        /// user and dateTime, and also the fields of its subclass when it is one.
        /// </summary>
        public GWHistoryEvent historyEvent;
    }

    /// <summary>
    /// The client sends it with data null; the gateway answers with data holding the compressed,
    /// serialized GWHistoryEvent[] (DataUtil).
    /// </summary>
    [Serializable]
    public class GetPreviousHistoryEventsMsg
    {
        public DateTime start;
        public uint count;
        public bool searchForward;
        /// <summary>
        /// To read a reply's data, use DataUtil.Deserialize(DataUtil.Decompress(data)) and cast the
        /// result to GWHistoryEvent[]. This undoes Serialize and then Compress in reverse order.
        /// </summary>
        public byte[] data;

        public GetPreviousHistoryEventsMsg(DateTime start, uint count, bool searchForward, byte[] data)
        {
            this.start = start;
            this.count = count;
            this.searchForward = searchForward;
            this.data = data;
        }
    }

    [Serializable]
    public class HistoryAudioFileStartMsg
    {
        public AudioID aid;
        public float pos;

        public HistoryAudioFileStartMsg(AudioID aid, float pos)
        {
            this.aid = aid;
            this.pos = pos;
        }
    }

    [Serializable]
    public class HistoryAudioFileStopMsg
    {
    }

    [Serializable]
    public class HistoryAudioFileStateChangeMsg
    {
        public FILESTREAMERSTATE state;
        public float pos;
        public AudioID audioId;
        public PCMAudioFormat audioFormat;
    }

    [Serializable]
    public class HistoryAudioFileDataMsg
    {
        public AudioID aid;
        public byte[] data;
        /// <summary>
        /// A ushort, 0 to 65535, like AudioStreamDataMsg.idx.
        /// </summary>
        public ushort packetNumber;
        public float pos;
    }

    [Serializable]
    public class RemoteAssistanceMsg
    {
    }

    [Serializable]
    public class RemoteAssistanceReplyMsg
    {
        public ushort port;
    }

    [Serializable]
    public class PingMsg
    {
        public ushort id;

        public PingMsg(ushort id)
        {
            this.id = id;
        }
    }

    [Serializable]
    public class PingReplyMsg
    {
        /// <summary>
        /// Carries an id of the same type as PingMsg.id.
        /// </summary>
        public ushort id;
    }

    [Serializable]
    public class PingDataMsg
    {
        public ushort id;
        /// <summary>
        /// One type serves both directions, and reply marks which one this instance is.
        /// </summary>
        public bool reply;
        public byte[] data;

        public PingDataMsg(ushort id, bool reply, byte[] data)
        {
            this.id = id;
            this.reply = reply;
            this.data = data;
        }
    }

    [Serializable]
    public class RemoteDebugMsg
    {
    }

    [Serializable]
    public class UpdateGatewayTimeMsg
    {
        public DateTime dateTime;
    }

    /// <summary>
    /// Sent when the trial has expired; the client disconnects.
    /// </summary>
    [Serializable]
    public class ExitClientApplicationMsg
    {
    }

    [Serializable]
    public class GatewayNameMsg
    {
        public string name;
    }

    [Serializable]
    public class GatewayRadioIdMsg
    {
        public int radioId;
    }

    [Serializable]
    public class RadioFirmwareVersMsg
    {
        /// <summary>
        /// FirmwareVersion holds major, minor and build as ints.
        /// </summary>
        public FirmwareVersion version;
    }

    [Serializable]
    public class ClientNotifyMsg
    {
        public NotifyMessage msg;
    }

    [Serializable]
    public class TelemetryMsg
    {
    }

    [Serializable]
    public class LocationMsg
    {
    }

    [Serializable]
    public class CallStatsMsg
    {
    }

    [Serializable]
    public class ARSDataMsg
    {
    }

    [Serializable]
    public class GPSDataMsg
    {
    }

    [Serializable]
    public class PatchUpdateMsg
    {
        /// <summary>
        /// PatchId here is a byte array while LoginRequest.patchId is a ulong; none of these types
        /// converts between the two.
        /// </summary>
        public byte[] PatchId;
        public int[] Ips;
    }
}
