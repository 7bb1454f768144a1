/*
 * User identifies a client, radio or group and compares by id and kind flags, not by name. AudioID
 * compares streams by value, so it can key hash tables and match ids from separately deserialized
 * messages. TurboVUiEndPoint parses a host-and-port string and converts to an IPEndPoint,
 * resolving host names through DNS. The other classes carry serializable fields or pair a gateway
 * client with its socket.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using mototrbo_lib.XCMP;

namespace TurboVUi
{
    /// <summary>
    /// A dispatch client, a radio or a talk group. Id 0 with no kind flags is the unknown user.
    /// </summary>
    [Serializable]
    public class User
    {
        public uint id;
        public string name = "";
        public bool isClient, isAdmin, isGroup, isMototrboRadio, isMDC, isBase;

        public bool IsEqualTo(User u)
        {
            // Only id and the isClient, isGroup and isMDC flags are compared. Radio 5 named "A"
            // equals radio 5 named "B", but MDC group 5 differs from digital group 5 by isMDC. A
            // null u gives false.
            return u != null && id == u.id && isClient == u.isClient && isGroup == u.isGroup && isMDC == u.isMDC;
        }

        public override string ToString()
        {
            // An empty name shows the id instead, so a user from CreateUnknownId() prints "0".
            return name.Length > 0 ? name : id.ToString();
        }

        public static User CreateUnknownId()
        {
            return new User();
        }

        /// <summary>
        /// A digital address makes a MOTOTRBO radio; the analog address an MDC radio.
        /// </summary>
        public static User CreateRadioId(XCMP_CALLCTRL_REMOTE_ADDR_TYPE type, uint id, string name)
        {
            bool digital = type == XCMP_CALLCTRL_REMOTE_ADDR_TYPE.XCMP_CALLCTRL_REMOTE_ADDR_TYPE_RADIO_DIGITAL;
            // Any address type other than the digital one yields isMDC true, so exactly one of
            // isMototrboRadio and isMDC is set.
            return new User { id = id, name = name, isMototrboRadio = digital, isMDC = !digital };
        }

        public static User CreateDigitalGroupId(uint id, string name)
        {
            return new User { id = id, name = name, isMototrboRadio = true, isGroup = true };
        }

        public static User CreateMDCGroupId(uint id, string name)
        {
            return new User { id = id, name = name, isMDC = true, isGroup = true };
        }
    }

    [Serializable]
    public class UserAccount
    {
    }

    [Serializable]
    public class FirmwareVersion
    {
        public int major, minor, build;
    }

    [Serializable]
    public class PCUserEx
    {
    }

    [Serializable]
    public class NotifyMessage
    {
        public string text;
    }

    public class ArrayListEx : ArrayList
    {
    }

    [Serializable]
    public class UserAvailabilityStruct
    {
        public User user;
        public bool available;
    }

    [Serializable]
    public class UserAvailabilityStructV2 : UserAvailabilityStruct
    {
    }

    [Serializable]
    public class Zone
    {
        public string name;
        public Channel[] channels;
    }

    [Serializable]
    public class Channel
    {
        public string name;
        public CHANNEL_TYPE type;
    }

    /// <summary>
    /// Identifies one audio stream: the sending user, its stream number and the sending workstation.
    /// Two ids are equal when these values are.
    /// </summary>
    [Serializable]
    public class AudioID
    {
        public User user;
        public ushort streamId;
        public ulong clientUniqueId;

        public AudioID()
        {
        }

        public AudioID(User user, ushort streamId, ulong clientUniqueId)
        {
            this.user = user;
            this.streamId = streamId;
            this.clientUniqueId = clientUniqueId;
        }

        uint UserId
        {
            // A null user counts as id 0, the same as the unknown user's id.
            get { return user == null ? 0 : user.id; }
        }

        public override bool Equals(object obj)
        {
            AudioID a = obj as AudioID;
            // Only the user's id is compared, not its flags. Radio 5 and group 5 with the same
            // streamId and clientUniqueId are equal here, although User.IsEqualTo tells them
            // apart.
            return a != null && a.UserId == UserId && a.streamId == streamId && a.clientUniqueId == clientUniqueId;
        }

        public override int GetHashCode()
        {
            // << binds tighter than ^. UserId 1 and streamId 2 give 1 ^ 0x20000 = 0x20001, which
            // is then XORed with the workstation hash; equal ids always yield equal hashes.
            return (int)UserId ^ streamId << 16 ^ clientUniqueId.GetHashCode();
        }

        public static bool operator ==(AudioID a, AudioID b)
        {
            // Checking null by reference first keeps a null left side from calling Equals. Two
            // nulls are equal; null and an instance are not.
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(AudioID a, AudioID b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            // For example, user 5, stream 3 and workstation 77 print "5/3/77".
            return UserId + "/" + streamId + "/" + clientUniqueId;
        }
    }

    [Serializable]
    public class PCMAudioFormat
    {
        public ushort samplesPerSecond, bitsPerSample;
        public AudioFormatCompression compression;

        public PCMAudioFormat(ushort samplesPerSecond, ushort bitsPerSample, AudioFormatCompression compression)
        {
            this.samplesPerSecond = samplesPerSecond;
            this.bitsPerSample = bitsPerSample;
            this.compression = compression;
        }
    }

    /// <summary>
    /// A gateway address written "host[:port]"; the host may be a name or an IP address.
    /// </summary>
    public class TurboVUiEndPoint
    {
        public const int DefaultPort = 4500;
        public string host;
        public int port;

        public TurboVUiEndPoint(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        public static TurboVUiEndPoint Parse(string s)
        {
            // "gw:4600" gives gw and 4600, and "gw" gives DefaultPort. "a:b:c", ":4600" and "gw:"
            // throw FormatException, the last from int.Parse. An IPv6 literal has more than one
            // colon and is rejected, and a null s throws on Trim.
            string[] parts = s.Trim().Split(':');
            if (parts.Length > 2 || parts[0].Length == 0)
                throw new FormatException("Invalid end point: " + s);
            // The port is not range-checked here. A value such as 70000 fails only on conversion,
            // in the IPEndPoint constructor.
            return new TurboVUiEndPoint(parts[0], parts.Length == 2 ? int.Parse(parts[1]) : DefaultPort);
        }

        public static explicit operator IPEndPoint(TurboVUiEndPoint ep)
        {
            IPAddress ip;
            // An IP literal is used as it is; otherwise DNS is queried and the first IPv4 address
            // is taken. With no IPv4 result, ip stays null and the IPEndPoint constructor throws
            // ArgumentNullException. A failed lookup throws from Dns.GetHostAddresses.
            if (!IPAddress.TryParse(ep.host, out ip))
                ip = Array.Find(Dns.GetHostAddresses(ep.host), a => a.AddressFamily == AddressFamily.InterNetwork);
            return new IPEndPoint(ip, ep.port);
        }
    }

    public class TurboVUi_Gateway_Client_Settings
    {
        public TurboVUi_Gateway_Client client;
        public AsyncSocket.SocketClient socket;

        public TurboVUi_Gateway_Client_Settings(TurboVUi_Gateway_Client client, AsyncSocket.SocketClient socket)
        {
            this.client = client;
            this.socket = socket;
        }
    }
}
