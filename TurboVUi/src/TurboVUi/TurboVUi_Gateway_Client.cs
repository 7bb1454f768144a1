/*
 * Connects a desktop client to a radio gateway server over an AsyncSocket connection, logs in, and
 * then turns each incoming server message into a .NET event while offering methods that send
 * requests back. Connect opens the socket asynchronously; when the attempt completes,
 * socket_OnConnectAttempt sends a LoginRequest, and the LoginReply (or the failed attempt) ends in
 * SetLoginReply, which raises OnConnect. Outgoing calls either fire a message or block on
 * SendObjectToServerWait and check the reply's type. Outgoing audio follows an IDLE, WAITING,
 * TRANSFERING state machine guarded by lock(this), with a buffer and a one-shot timer. Static
 * members (audio manager, MAC, IP list, compression) are shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using AsyncSocket;
using mototrbo_lib;
using mototrbo_lib.XCMP;
using System.Windows.Forms;
using TurboVUi;
using System.IO;
using DSPUtility;
using FileLogLib;
using System.Linq;
using XCMP = mototrbo_lib.XCMP;

namespace TurboVUi
{
    /// <summary>
    /// One instance holds one gateway session, and disconnecting and calling Connect again reuses
    /// it. Channel, zone, display and history state all come from server messages handled by the
    /// RECV_ methods below, which the constructor registers with the socket.
    /// </summary>
    public class TurboVUi_Gateway_Client : ITurboVUiGatewayClient
    {
        /// <summary>
        /// MajorVersion and MinorVersion are sent in every LoginRequest. BuildVersion is not passed
        /// to the login request.
        /// </summary>
        public static int MajorVersion = 7;
        public static int MinorVersion = 0;
        public static int BuildVersion = 3;
        /// <summary>
        /// Milliseconds that TransmitRequest waits for a RequestToSendAudioReplyMsg before
        /// AsyncAudioTransferTimeout treats the request as refused.
        /// </summary>
        public static int TransferTimeout = 4000;

        /// <summary>
        /// Created once in the static constructor and shared by all instances; used to play
        /// received live audio and history audio streams, keyed by AudioID.
        /// </summary>
        public static TurboVUiAudioLib.TurboVUiAudioManager AudioManager = null;
        /// <summary>
        /// Filled once by the static constructor, or set to "unknown" when no network info is
        /// found; GetMAC returns it unless MACOverride is non-empty.
        /// </summary>
        private static string macAddress = "";
        /// <summary>
        /// Host addresses kept only when their text splits into exactly four dot-separated parts,
        /// sent as an array in every login request.
        /// </summary>
        private static List<string> ipList = new List<string>();
        /// <summary>
        /// Static, so every instance uses the same setting: it goes into LoginRequest as the
        /// requested receive compression, is passed to ConvertAudio.Encode for outgoing data, and
        /// appears in the AudioStreamBeginMsg format.
        /// </summary>
        public static AudioFormatCompression AudioFormatCompression = AudioFormatCompression.None;
        /// <summary>
        /// Static switch checked by RECV_CallAlertMsg and RECV_CallAlertHistoryEvent; when false,
        /// incoming call alerts and V1 call-alert history events are dropped for every instance.
        /// </summary>
        public static bool AllowRecvCallAlert = true;
        /// <summary>
        /// Its Id is the third part of every AudioID built by GetAudioID, the same for all
        /// instances in the process.
        /// </summary>
        private static ClientUniqueId ClientUniqueId = new ClientUniqueId();

        /// <summary>
        /// When set to a non-empty string, it is sent in the login request in place of the detected
        /// MAC address.
        /// </summary>
        public String MACOverride = null;

        public string GatewayName = "";
        public int GatewayRadioId = 0;

        /// <summary>
        /// Replaced with the reply's user in SetLoginReply and not cleared by ResetState, so it is
        /// sent back as lastUserLogin on the next login. It is also the sender in
        /// AudioStreamBeginMsg, the user in GetAudioID, and the substitute for base users in V2
        /// history.
        /// </summary>
        public User User = new User();
        public UserAccount Account = new UserAccount();
        public FirmwareVersion RadioFirmwareVersion = new FirmwareVersion();

        public ushort GatewayMajVers = 0, GatewayMinVers = 0, GatewayBuildVers = 0;

        /// <summary>
        /// Outgoing audio state: TransmitRequest moves IDLE to WAITING; a successful reply moves
        /// WAITING to TRANSFERING; a refused reply, the timeout, EndTransmit, ResetState or a
        /// disconnect return it to IDLE.
        /// </summary>
        public SENDAUDIOSTATE sendAudioState = SENDAUDIOSTATE.IDLE;

        public bool PlayAudio = true;
        /// <summary>
        /// When false, incoming text messages, sent-text notifications and text history events are
        /// not raised.
        /// </summary>
        public bool AllowTexts = true;
        /// <summary>
        /// When false, live audio is not played and its events are not raised, call status changes
        /// are ignored and audio history events are filtered out.
        /// </summary>
        public bool AllowAudio = true;
        /// <summary>
        /// Passed in the AudioStreamBeginMsg sent when this client starts transmitting.
        /// </summary>
        public byte CrossMuteId = 0;

        #region Events
        public delegate void OnConnectDel(TurboVUi_Gateway_Client client, LoginReply reply);
        public event OnConnectDel OnConnect;

        public delegate void OnDisconnectDel(TurboVUi_Gateway_Client client, bool expired);
        public event OnDisconnectDel OnDisconnect;

        public delegate void OnDisplayChangeDel(RadioDisplayLineMsg[] lines);
        public event OnDisplayChangeDel OnDisplayChange;

        public event OnCallStatusChangeDel OnCallStatusChange;

        public delegate void OnIndicatorUpdateDel(INDICATOR_ID ind_id, INDICATOR_STATE state);
        public event OnIndicatorUpdateDel OnIndicatorUpdate;

        public event OnCallAlertDel OnCallAlert;

        public delegate void OnExitCallAlertDel();
        public event OnExitCallAlertDel OnExitCallAlert;

        public delegate void OnReceiveTextMessageDel(TurboVUi_Gateway_Client client, User fromUser, string text, DateTime dateTime);
        public event OnReceiveTextMessageDel OnReceiveTextMessage;

        public delegate void OnSentTextMessageDel(TurboVUi_Gateway_Client client, User fromUser, User toUser, ushort tmsid, string text, DateTime dateTime);
        public event OnSentTextMessageDel OnSentTextMessage;

        public delegate void OnAckTextMessageDel(TurboVUi_Gateway_Client client, ushort tmsid, bool success);
        public event OnAckTextMessageDel OnAckTextMessage;

        public delegate void OnHistoryEventDel(TurboVUi_Gateway_Client client, HistoryEvent historyEvent);
        public event OnHistoryEventDel OnHistoryEvent;

        public delegate void OnHistoryEventV2Del(TurboVUi_Gateway_Client client, HistoryEventV2 historyEvent);
        public event OnHistoryEventV2Del OnHistoryEventV2;

        public delegate void OnTelemetryEventV2Del(TurboVUi_Gateway_Client client, TelemetryHistoryEventV2 telemEvent);
        public event OnTelemetryEventV2Del OnTelemetryEventV2;

        public delegate void OnRemoveHistoryEventDel(HistoryEvent historyEvent);
        public event OnRemoveHistoryEventDel OnRemoveHistoryEvent;

        public delegate void OnEmergencyStateChangeDel(bool enabled);
        public event OnEmergencyStateChangeDel OnEmergencyStateChange;

        public event OnEmergencyReceiveDel OnEmergencyReceive;


        public delegate void OnPwrStateChangeDel(PwrStateMsg.PWR_LEVEL level);
        public event OnPwrStateChangeDel OnPwrStateChange;

        public delegate void OnMonitorStateChangeDel(bool enabled);
        public event OnMonitorStateChangeDel OnMonitorStateChange;


        public delegate void OnScanStateChangeDel(bool enabled);
        public event OnScanStateChangeDel OnScanStateChange;

        public delegate void OnChannelZoneStateChangeDel(ushort chan, ushort zone, CHANNEL_TYPE chanType);
        public event OnChannelZoneStateChangeDel OnChannelZoneStateChange;

        public delegate void OnChannelZoneNameUpdateDel(Zone[] zones);
        public event OnChannelZoneNameUpdateDel OnChannelZoneNameUpdate;

        public delegate void OnGetPreviosHistoryEventsDel(HistoryEvent[] historyEvents, bool searchForward);
        public event OnGetPreviosHistoryEventsDel OnGetPreviosHistoryEvents;

        public delegate void OnHistoryAudioFileStateChangeDel(bool playing, float position);
        public event OnHistoryAudioFileStateChangeDel OnHistoryAudioFileStateChange;

        public delegate void OnPingReplyDel(TimeSpan timeSpan);
        public event OnPingReplyDel OnPingReply;

        public delegate void OnGatewayNameUpdateDel(String name);
        public event OnGatewayNameUpdateDel OnGatewayNameUpdate;

        public delegate void OnRxAudioStreamBeginDel(object sender, AudioStreamBeginMsg msg);
        public event OnRxAudioStreamBeginDel OnRxAudioStreamBegin;

        public delegate void OnAudioStreamDataDel(object sender, AudioStreamDataMsg msg);
        public event OnAudioStreamDataDel OnRxAudioStreamData, OnTxAudioStreamData;

        public delegate void OnRxAudioStreamEndDel(object sender, AudioStreamEndMsg msg);
        public event OnRxAudioStreamEndDel OnRxAudioStreamEnd;

        public event OnImmediateLocationResponseDel OnImmediateLocationResponse;

        public delegate void OnNotifyMessageDel(TurboVUi_Gateway_Client client, NotifyMessage notify);
        public event OnNotifyMessageDel OnNotifyMessage;

        public delegate void OnReceiveTelemetryDel(TurboVUi_Gateway_Client client, TelemetryMsg msg);
        public event OnReceiveTelemetryDel OnReceiveTelemetry;
        
        public delegate void OnReceiveLocationDel(TurboVUi_Gateway_Client client, LocationMsg msg);
        public event OnReceiveLocationDel OnReceiveLocation;

        /// <summary>
        /// Static, so it fires for location messages received by every instance, after that
        /// instance's own OnReceiveLocation.
        /// </summary>
        public static event OnReceiveLocationDel OnAnyReceiveLocation;

        /// <summary>
        /// Raised by SendServerUpgrade with progress from 0 to 1; error is non-null only when the
        /// upgrade failed, and then progress is 0.
        /// </summary>
        public delegate void OnUpgradeServerDel(TurboVUi_Gateway_Client client, float progress, Exception error);
        public event OnUpgradeServerDel OnUpgradeServer;

        public event MethodInvoker OnRadioConnect;
        public event MethodInvoker OnLoginReplyChange;

        public delegate void OnEndCallStatsDel(TurboVUi_Gateway_Client client, CallStatsMsg msg);
        public event OnEndCallStatsDel OnEndCallStats;

        public delegate void OnARSDataMsgDel(TurboVUi_Gateway_Client client, ARSDataMsg msg);
        public event OnARSDataMsgDel OnARSDataMsg;

        public delegate void OnGPSDataMsgDel(TurboVUi_Gateway_Client client, GPSDataMsg msg);
        public event OnGPSDataMsgDel OnGPSDataMsg;

        public event OnChangeUserStatusDel OnChangeUserStatus;

        public delegate void OnRemoteCheckRadioResponseDel(User user, bool success);
        public event OnRemoteCheckRadioResponseDel OnRemoteCheckRadioResponse;

        public delegate void OnPatchUpdatedDel(TurboVUi_Gateway_Client client, byte[] patchId, int[] ips);
        public event OnPatchUpdatedDel OnPatchUpdated;
        #endregion

        /// <summary>
        /// Created once in the constructor and kept for the life of the instance; Connect and
        /// Disconnect reuse it.
        /// </summary>
        private AsyncSocket.SocketClient socket;
        public string Username { get; private set; }
        public string Password { get; private set; }
        private LICENSE_TYPE licenseType;
        private delegate void SendServerUpgradeDel();
        private enum UseDisplayMsgType { Version1 = 0, Version2 = 1 }

        /// <summary>
        /// The setter raises OnLoginReplyChange. ResetState and socket_OnDisconnect write the
        /// loginReply field directly, so resets do not raise it.
        /// </summary>
        public LoginReply LoginReply
        {
            get { return loginReply; }
            private set 
            { 
                loginReply = value;
                if (OnLoginReplyChange != null)
                    OnLoginReplyChange();
            }
        }

        /// <summary>
        /// The setter raises OnRadioConnect only when the value actually changes. TransmitRequest
        /// needs this to be true for TRANSMIT and CLIENT_LOOPBACK requests.
        /// </summary>
        public bool IsRadioConnected
        {
            get { return isRadioConnected; }
            private set 
            { 
                if (isRadioConnected == value)
                    return;
                
                isRadioConnected = value;

                if (OnRadioConnect != null)
                    OnRadioConnect();
            }
        }

        /// <summary>
        /// Set by SetLoginReply each time a login outcome is recorded, including a failed connect
        /// attempt.
        /// </summary>
        private AutoResetEvent loginResetEvent = new AutoResetEvent(false);
        private AutoResetEvent connectResetEvent = new AutoResetEvent(false);

        private String GetMAC()
        {
            if (!String.IsNullOrEmpty(MACOverride))
                return MACOverride;
            else
                return macAddress;
        }

        private LoginReply loginReply = new LoginReply();

        /// <summary>
        /// Baseline pair written together by RECV_UpdateGatewayTimeMsg: the gateway's reported time
        /// and local UTC at the moment it arrived. While either is MinValue, GatewayTime falls back
        /// to local time.
        /// </summary>
        private DateTime gatewayStartTime = DateTime.MinValue;
        private DateTime localStartTime = DateTime.MinValue;

        private CALL_DIRECTION callDirection = CALL_DIRECTION.IDLE;

        private ServerUpgradeMsg ServerUpgrade = null;

        /// <summary>
        /// Replaced as a whole by RECV_PCUserExAvailableMsg; both that handler and PCUsers lock on
        /// the list itself.
        /// </summary>
        private List<PCUserEx> pcUsers = new List<PCUserEx>();
        private bool trialHasExpired = false;

        private bool isRadioConnected = false;

        public TurboVUi_Gateway_Client_Settings Settings = null;


        /// <summary>
        /// Holds PCM written by TransmitData while a transmit request is WAITING; flushed as the
        /// first packets once the request is granted, and replaced by ClearTransmitBuffer.
        /// </summary>
        private MemoryStream transmitAudioWhileWaiting = new MemoryStream();
        /// <summary>
        /// 1-based zone and channel numbers as last reported by the server; 0, the start value,
        /// indexes nothing, so the lookups below return INVALID or "". Zones is swapped under
        /// ZonesLock.
        /// </summary>
        public ushort Channel = 0, Zone = 0;
        public object ZonesLock = new object();
        public Zone[] Zones = new Zone[0];

        /// <summary>
        /// Set only by the patch constructor and sent as patchId in every login request; 0 for
        /// clients created by the other constructors.
        /// </summary>
        private ulong loginPatchId = 0;

        /// <summary>
        /// Runs once, before the first instance is created or any static member is used.
        /// </summary>
        static TurboVUi_Gateway_Client()
        {
            // Get MAC Address of adapter
            NetworkInfo networkInfo = NetworkManagement.GetNetworkSettings(null);
            if (networkInfo != null)
            {
                macAddress = networkInfo.MACAddress;
            }
            else
            {
                macAddress = "unknown";
            }

            try
            {
                ipList.Clear();
                // A failed host lookup is only logged; ipList then stays empty and logins still go
                // ahead with no addresses.
                IPAddress[] hostIPs = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
                foreach (IPAddress ip in hostIPs)
                {
                    if (ip.ToString().Split('.').Length == 4)
                        ipList.Add(ip.ToString());
                }
            }
            catch(Exception e)
            {
                FileLog.Error(e.ToString());
            }

            // Called here so it has run before any instance constructor creates a socket or
            // registers message types.
            RegisterTypes.Init();

            AudioManager = new TurboVUiAudioLib.TurboVUiAudioManager(false);
        }

        /// <summary>
        /// Patch client: CAPTIVE_HOST license, username "Patch", empty password and no invoke
        /// control; loginPatchId is set after the chained constructor has run, and before Connect
        /// sends it.
        /// </summary>
        public TurboVUi_Gateway_Client(TurboVUiEndPoint host, ulong patchId)
            : this(LICENSE_TYPE.CAPTIVE_HOST, host, "Patch", "")
        {
            loginPatchId = patchId;
        }

        public TurboVUi_Gateway_Client(LICENSE_TYPE licenseType, TurboVUiEndPoint host, string username, string password)
            : this(licenseType, host, username, password, null)
        {
        }

        bool isConnecting = false;

        /// <summary>
        /// Stores login data, creates the socket, and registers one handler per incoming message
        /// type. Most registrations pass invokeObject; the audio stream, login, user status, call
        /// stats, ARS, GPS and patch handlers are registered without it. Settings is built last,
        /// once the socket exists.
        /// </summary>
        public TurboVUi_Gateway_Client(LICENSE_TYPE licenseType, TurboVUiEndPoint host, string username, string password, Control invokeObject)
        {
            this.licenseType = licenseType;
            this.invokeObject = invokeObject;
            SetLoginInfo(host, username, password);

            socket = new AsyncSocket.SocketClient();
            socket.OnConnectAttempt += new AsyncSocket.OnSocketConnectDel(socket_OnConnectAttempt);
            socket.OnDisconnect += new AsyncSocket.OnSocketDisconnectDel(socket_OnDisconnect);

            socket.RegisterObject<ServerConnectMsg>(RECV_ServerConnectMsg);
            socket.RegisterObject<LoginReply>(RECV_LoginReply);
            socket.RegisterObject<RequestToSendAudioReplyMsg>(RECV_RequestToSendAudioReply);
            // Audio stream begin, data and end get a null control and a false third argument,
            // unlike the history and radio-state messages, which are registered with invokeObject.
            socket.RegisterObject<AudioStreamBeginMsg>(null, RECV_AudioStreamBegin, false);
            socket.RegisterObject<AudioStreamDataMsg>(null, RECV_AudioStreamData, false);
            socket.RegisterObject<AudioStreamEndMsg>(null, RECV_AudioStreamEnd, false);

            socket.RegisterObject<PCUserExAvailableMsg>(RECV_PCUserExAvailableMsg);

            socket.RegisterObject<UserStatusChangeMsg>(RECV_UserStatusChangeMsg);
            socket.RegisterObject<UserStatusChangeMsgV2>(RECV_UserStatusChangeMsgV2);

            socket.RegisterObject<GWTextHistoryEvent>(invokeObject, RECV_TextHistoryEvent);
            socket.RegisterObject<GWEmergencyHistoryEvent>(invokeObject, RECV_EmergencyHistoryEvent);
            socket.RegisterObject<GWCallAlertHistoryEvent>(invokeObject, RECV_CallAlertHistoryEvent);
            socket.RegisterObject<GWAudioHistoryEvent>(invokeObject, RECV_AudioHistoryEvent);

            socket.RegisterObject<GWTextHistoryEventV2>(invokeObject, RECV_TextHistoryEventV2);
            socket.RegisterObject<GWEmergencyHistoryEventV2>(invokeObject, RECV_EmergencyHistoryEventV2);
            socket.RegisterObject<GWCallAlertHistoryEventV2>(invokeObject, RECV_CallAlertHistoryEventV2);
            socket.RegisterObject<GWAudioHistoryEventV2>(invokeObject, RECV_AudioHistoryEventV2);
            socket.RegisterObject<GWGPSHistoryEventV2>(invokeObject, RECV_GPSHistoryEventV2);
            socket.RegisterObject<GWTelemetryHistoryEventV2>(invokeObject, RECV_TelemetryHistoryEventV2);

            socket.RegisterObject<RadioStateChangeMsg>(invokeObject, RECV_RadioStateChangeMsg);
            // The V1 display message also takes a false third argument, like the audio stream
            // messages, but keeps invokeObject.
            socket.RegisterObject<RadioDisplayMsg>(invokeObject, RECV_DisplayChangeMsg, false);
            socket.RegisterObject<RadioDisplay2Msg>(invokeObject, RECV_RadioDisplay2Msg);
            socket.RegisterObject<CallStatusChangeMsg>(invokeObject, RECV_CallStatusChangeMsg);
            socket.RegisterObject<IndicatorUpdateMsg>(invokeObject, RECV_IndicatorUpdateMsg);
            socket.RegisterObject<IndicatorsUpdateMsg>(invokeObject, RECV_IndicatorsUpdateMsg);
            socket.RegisterObject<CallAlertMsg>(invokeObject, RECV_CallAlertMsg);
            socket.RegisterObject<ExitCallAlertMsg>(invokeObject, RECV_ExitCallAlertMsg);
            socket.RegisterObject<ReceiveTextMsg>(invokeObject, RECV_ReceiveTextMsg);
            socket.RegisterObject<OnSendTextMsg>(invokeObject, RECV_OnSendTextMsg);
            socket.RegisterObject<AckTextMsg>(invokeObject, RECV_AckTextMsg);
            socket.RegisterObject<ScanStateMsg>(invokeObject, RECV_ScanStateMsg);
            socket.RegisterObject<MonitorStateMsg>(invokeObject, RECV_MonitorStateMsg);

            socket.RegisterObject<EmergencyStateMsg>(invokeObject, RECV_EmergencyStateMsg);
            socket.RegisterObject<EmergencyReceiveMsg>(invokeObject, RECV_EmergencyReceiveMsg);
            socket.RegisterObject<ChannelZoneStateMsg>(invokeObject, RECV_ChannelZoneStateMsg);
            socket.RegisterObject<PwrStateMsg>(invokeObject, RECV_PwrStateMsg);

            socket.RegisterObject<RemoveHistoryEventMsg>(invokeObject, RECV_RemoveHistoryEvent);
            socket.RegisterObject<ChannelZoneNameUpdateMsg>(invokeObject, RECV_ChannelZoneNameUpdateMsg);
            socket.RegisterObject<GetPreviousHistoryEventsMsg>(invokeObject, RECV_GetPreviousHistoryEventsMsg);

            socket.RegisterObject<HistoryAudioFileDataMsg>(invokeObject, RECV_HistoryAudioFileDataMsg);
            socket.RegisterObject<HistoryAudioFileStateChangeMsg>(invokeObject, RECV_HistoryAudioFileStateChangeMsg);
            socket.RegisterObject<RemoteAssistanceReplyMsg>(invokeObject, RECV_RemoteAssistanceReplyMsg);
            socket.RegisterObject<PingReplyMsg>(invokeObject, RECV_PingReplyMsg);
            socket.RegisterObject<UpdateGatewayTimeMsg>(invokeObject, RECV_UpdateGatewayTimeMsg);
            socket.RegisterObject<ExitClientApplicationMsg>(invokeObject, RECV_ExitClientApplicationMsg);
            
            socket.RegisterObject<GatewayNameMsg>(invokeObject, RECV_GatewayNameMsg);
            socket.RegisterObject<RadioFirmwareVersMsg>(invokeObject, RECV_RadioFirmwareVersMsg);
            socket.RegisterObject<RemoteCheckRadioResponseMsg>(invokeObject, RECV_RemoteCheckRadioResponseMsg);
            socket.RegisterObject<GatewayRadioIdMsg>(invokeObject, RECV_GatewayRadioIdMsg);

            socket.RegisterObject<ImmediateLocationResponseMsg>(invokeObject, RECV_ImmediateLocationResponseMsg);

            socket.RegisterObject<ClientNotifyMsg>(invokeObject, RECV_ClientNotifyMsg);
            socket.RegisterObject<TelemetryMsg>(invokeObject, RECV_TelemetryMsg);
            socket.RegisterObject<LocationMsg>(invokeObject, RECV_LocationMsg);

            socket.RegisterObject<PingDataMsg>(invokeObject, RECV_PingDataMsg);
            socket.RegisterObject<RemoteDebugMsg>(invokeObject, RECV_RemoteDebugMsg);
            socket.RegisterObject<CallStatsMsg>(RECV_CallStatsMsg);
            socket.RegisterObject<ARSDataMsg>(RECV_ARSDataMsg);

            socket.RegisterObject<GPSDataMsg>(RECV_GPSDataMsg);

            socket.RegisterObject<PatchUpdateMsg>(RECV_PatchUpdateMsg);

            Settings = new TurboVUi_Gateway_Client_Settings(this, socket);
        }

        /// <summary>
        /// Lets callers attach handlers for further message types to the same socket, alongside the
        /// ones registered by the constructor.
        /// </summary>
        public void RegisterObject<T>(OnReceiveMessageDel<T> del)
        {
            socket.RegisterObject<T>(del);
        }

        /// <summary>
        /// Only stores the values; socket_OnConnectAttempt reads them when it builds the login
        /// request, so changes take effect on the next Connect.
        /// </summary>
        public void SetLoginInfo(TurboVUiEndPoint host, string username, string password)
        {
            this.Host = host;
            this.Username = username;
            this.Password = password;
        }

        /// <summary>
        /// A call made while isConnecting is true is ignored. State is reset before the socket
        /// connects, so IsConnected is false until a new login reply arrives. Host is converted to
        /// an IPEndPoint by an explicit cast.
        /// </summary>
        public void Connect()
        {
            if (!isConnecting)
            {
                isConnecting = true;
                // Clear Any Login State
                ResetState();
                // isConnecting is cleared when the attempt ends: login reply, failed connect or disconnect
                socket.ConnectAsync((IPEndPoint)Host);
            }
        }

        /// <summary>
        /// Called when a connect attempt completes. On success it sends the LoginRequest built from
        /// license, credentials, OS user and machine name, IPv4 list, MAC and version. On failure
        /// it records the current (reset) reply, which clears isConnecting and still raises
        /// OnConnect.
        /// </summary>
        void socket_OnConnectAttempt(SocketClient sender)
        {
            if (socket.IsConnected())
            {
                // IGNORE keeps IsConnected false between the socket connecting and the real
                // LoginReply arriving.
                this.LoginReply.response = LOGIN_REPLY.IGNORE;
                string username = Environment.UserName;
                string computername = Environment.MachineName;

                LoginRequest loginRequest = new LoginRequest(
                    licenseType,
                    Username, Password, username, computername,
                    ipList.ToArray(),
                    GetMAC(), MajorVersion, MinorVersion);
                loginRequest.receiveAudioCompression = AudioFormatCompression;
                loginRequest.patchId = loginPatchId;
                // On the first connect this is the default User; after a login it is the user from
                // the previous reply, because ResetState does not clear it.
                loginRequest.lastUserLogin = this.User;

                socket.SendObjectToServer(loginRequest);
            }
            else
            {
                // implies the socket has disconnected
                SetLoginReply(this.LoginReply);
            }
        }

        public TurboVUiEndPoint Host { get; private set; }

        /// <summary>
        /// True only when the socket is connected and the last login reply is SUCCESS or
        /// ALREADY_LOGGED_IN; TransmitRequest and UpgradeServer depend on it.
        /// </summary>
        public bool IsConnected()
        {
            bool isConnected = false;
            if (socket != null)
                isConnected = socket.IsConnected() &&
                    (loginReply.response == LOGIN_REPLY.SUCCESS ||
                    loginReply.response == LOGIN_REPLY.ALREADY_LOGGED_IN);

            return isConnected;
        }

        /// <summary>
        /// Closes the socket with SocketError.Shutdown as the reason; socket_OnDisconnect does the
        /// client-side cleanup.
        /// </summary>
        public void Disconnect()
        {
            socket.Disconnect(System.Net.Sockets.SocketError.Shutdown);
        }

        /// <summary>
        /// Clears per-session state before a connect and after a disconnect. sendAudioState is
        /// forced to IDLE without sending an end message, and display handling returns to Version1
        /// until a RadioDisplay2Msg is seen again. User, Zones, Channel, Zone, gateway time and
        /// CurrentPatch are kept.
        /// </summary>
        private void ResetState()
        {

            this.loginReply = new LoginReply();
            this.loginReply.response = default(LOGIN_REPLY);

            this.sendAudioState = SENDAUDIOSTATE.IDLE;
            this.lastBottomDisplay = DateTime.MinValue;
            this.lastTopDisplay = DateTime.MinValue;
            this.GatewayRadioId = 0;
            this.GatewayName = "";
            this.trialHasExpired = false;
            this.useDisplayMsgType = UseDisplayMsgType.Version1;
        }

        /// <summary>
        /// The order matters: trialHasExpired is read before ResetState clears it, so OnDisconnect
        /// reports expired after an ExitClientApplicationMsg. EndTransmit runs before ResetState,
        /// which would set IDLE and make EndTransmit skip its AudioStreamEndMsg.
        /// </summary>
        void socket_OnDisconnect(SocketClient sender)
        {
            bool expired = trialHasExpired;

            // Set to IDLE to stop sending
            this.EndTransmit();

            // Clear Any Login State
            ResetState();
            // Clearing this lets Connect start a new attempt after the disconnect.
            isConnecting = false;

            loginReply = new LoginReply();
            if (OnDisconnect != null)
                OnDisconnect(this, expired);
        }

        void RECV_ServerConnectMsg(SocketConnection socket, ServerConnectMsg msg, ReceiveMessageData<ServerConnectMsg> args)
        {
        }

        void RECV_LoginReply(SocketConnection sockconn, LoginReply msg, ReceiveMessageData<LoginReply> args)
        {
            SetLoginReply(msg);
        }

        /// <summary>
        /// Both a real reply and a failed connect attempt end here. The LoginReply property setter
        /// raises OnLoginReplyChange first, then user, account and server versions (narrowed to
        /// ushort) are copied. isConnecting is cleared before OnConnect, so a handler can call
        /// Connect again.
        /// </summary>
        private void SetLoginReply(LoginReply msg)
        {
            this.LoginReply = msg;
            this.User = loginReply.user;
            this.Account = msg.account;
            this.GatewayMajVers = (ushort)msg.serverMajorVersion;
            this.GatewayMinVers = (ushort)msg.serverMinorVersion;
            this.GatewayBuildVers = (ushort)msg.serverBuildVersion;
            loginResetEvent.Set();
            isConnecting = false;
            if (OnConnect != null)
                OnConnect(this, loginReply);
        }

        #region Server Upgrade

        /// <summary>
        /// Keeps the whole file in one message and stores it in ServerUpgrade even when not
        /// connected. Then it returns false and sends nothing. When connected it starts
        /// SendServerUpgrade through the delegate's BeginInvoke and returns true at once; progress
        /// and errors come through OnUpgradeServer.
        /// </summary>
        public bool UpgradeServer(string adminPass, byte[] data, string runParams)
        {
            ServerUpgradeMsg serverUpgrade = new ServerUpgradeMsg();
            serverUpgrade.beginTransfer = true;
            serverUpgrade.fileSize = (uint)data.Length;
            serverUpgrade.adminPass = adminPass;
            serverUpgrade.runParams = runParams;
            serverUpgrade.data = data;

            ServerUpgrade = serverUpgrade;

            if (this.IsConnected())
            {
                new SendServerUpgradeDel(SendServerUpgrade).BeginInvoke(null, null);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Takes the pending message and clears ServerUpgrade before sending, so a second run
        /// without a new UpgradeServer call does nothing. It first sends the header with an empty
        /// data array and waits; only a bool true reply lets the transfer continue.
        /// </summary>
        private void SendServerUpgrade()
        {
            try
            {
                if (ServerUpgrade != null)
                {
                    ServerUpgradeMsg upgrade = ServerUpgrade;
                    byte[] data = ServerUpgrade.data;
                    ServerUpgrade = null;

                    upgrade.beginTransfer = true;
                    upgrade.data = new byte[0];
                    object resp = null;

                    // Tell Client to prepare for upgrade.
                    resp = socket.SendObjectToServerWait(upgrade);
                    // A null reply, a non-bool reply or false are all reported as "Invalid
                    // Password" with progress 0, and no data is sent.
                    if (resp == null || !(resp is bool) || !(bool)resp)
                    {
                        if (OnUpgradeServer != null)
                        {
                            OnUpgradeServer(this, 0, new Exception("Invalid Password"));
                        }
                        return;
                    }

                    // The file is sent in blocks of 50000 bytes, without waiting for replies
                    // between blocks. For a 120000-byte file, the first two passes copy 50000
                    // bytes each (idx 50000, then 100000), and the third allocates a 20000-byte
                    // array for the rest. Progress reported is 0.4167, 0.8333 and 1.0.
                    byte[] cdata = new byte[50000];

                    // Send Bytes
                    int idx = 0;
                    while (idx < data.Length)
                    {
                        // Strict less-than: when exactly 50000 bytes remain, the else branch runs
                        // and allocates a fresh 50000-byte array for the final block.
                        if (idx + cdata.Length < data.Length)
                        {
                            Array.Copy(data, idx, cdata, 0, cdata.Length);
                            idx += cdata.Length;
                        }
                        else
                        {
                            cdata = new byte[data.Length - idx];
                            Array.Copy(data, idx, cdata, 0, cdata.Length);
                            idx += cdata.Length;
                        }

                        // Each block repeats the admin password and total file size, with
                        // beginTransfer false to mark it as data rather than the header.
                        ServerUpgradeMsg blockUpgrade = new ServerUpgradeMsg();
                        blockUpgrade.beginTransfer = false;
                        blockUpgrade.adminPass = upgrade.adminPass;
                        blockUpgrade.fileSize = upgrade.fileSize;
                        blockUpgrade.data = cdata;

                        resp = null;
                        socket.SendObjectToServer(blockUpgrade);

                        if (OnUpgradeServer != null)
                        {
                            OnUpgradeServer(this, (float)idx / (float)data.Length, null);
                        }
                    }

                    // Signal Upgrade Complete
                    if (OnUpgradeServer != null)
                    {
                        // After the last block's 1.0 progress, a further 1f event signals
                        // completion.
                        OnUpgradeServer(this, 1f, null);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception during the transfer ends it and is passed to OnUpgradeServer with
                // progress 0.
                if (OnUpgradeServer != null)
                {
                    OnUpgradeServer(this, 0, e);
                }
            }
        }

        #endregion

        /// <summary>
        /// Converts the 1-based Zone and Channel to indexes under ZonesLock. For example Zone 2 and
        /// Channel 3 read Zones[1].channels[2].type. A zero, out-of-range value, missing zone table
        /// or missing channel list gives INVALID.
        /// </summary>
        public CHANNEL_TYPE ChannelType
        {
            get
            {
                int zone;
                int chan;

                lock (ZonesLock)
                {
                    zone = this.Zone - 1;
                    chan = this.Channel - 1;

                    if (Zones != null && zone >= 0 && zone < Zones.Length) // zone is between 0 and NumZones - 1
                    {
                        if (Zones[zone].channels != null && chan >= 0 && chan < Zones[zone].channels.Length) // chan is between 0 and NumChannels - 1
                        {
                            return Zones[zone].channels[chan].type;
                        }
                    }
                }
                return CHANNEL_TYPE.INVALID;
            }
        }

        /// <summary>
        /// Name of Zones[Zone - 1], or "" when Zone is 0 or beyond the table; it reads under
        /// ZonesLock so a concurrent table swap cannot interleave.
        /// </summary>
        public string ZoneName
        {
            get
            {
                lock (ZonesLock)
                {
                    Zone[] zones = this.Zones;
                    ushort zoneNum = this.Zone;
                    if (zones != null && zoneNum >= 1 && zoneNum <= zones.Length)
                        return zones[zoneNum - 1].name;
                }
                return "";
            }
        }

        /// <summary>
        /// Same bounds rule as ZoneName, applied to both numbers: "" unless Zone and Channel both
        /// fall within the current table.
        /// </summary>
        public string ChannelName
        {
            get
            {
                lock (ZonesLock)
                {
                    Zone[] zones = this.Zones;
                    ushort zoneNum = this.Zone;
                    ushort chanNum = this.Channel;
                    if (zones != null && zoneNum >= 1 && zoneNum <= zones.Length)
                    {

                        Zone zone = zones[zoneNum - 1];
                        if (zone.channels != null && chanNum >= 1 && chanNum <= zone.channels.Length)
                            return zone.channels[chanNum - 1].name;
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Last direction from a CallStatusChangeMsg accepted while AllowAudio was true.
        /// </summary>
        public CALL_DIRECTION CallDirection
        {
            get { return callDirection; }
        }

        /// <summary>
        /// Extrapolates gateway time from the last update: gateway time plus local UTC elapsed
        /// since it arrived. If the gateway reported 10:00:00 and 90 seconds have passed locally,
        /// this returns 10:01:30. Before any update it returns local DateTime.Now.
        /// </summary>
        public DateTime GatewayTime
        {
            get
            {
                if (gatewayStartTime == DateTime.MinValue || localStartTime == DateTime.MinValue)
                    return DateTime.Now;
                else
                    return gatewayStartTime.Add(DateTime.Now.ToUniversalTime().Subtract(localStartTime));
            }
        }

        /// <summary>
        /// Returns a copy made under the list lock, so callers can iterate while
        /// RECV_PCUserExAvailableMsg replaces the contents.
        /// </summary>
        public PCUserEx[] PCUsers
        {
            get
            {
                lock (pcUsers)
                    return pcUsers.ToArray();
            }
        }

        #region API

        /// <summary>
        /// Fire-and-forget; no reply is awaited and nothing is returned.
        /// </summary>
        public void SendTextMessage(User user, string text)
        {
            socket.SendObjectToServer(new SendTextMsg(user, text));
        }

        /// <summary>
        /// Blocks on SendObjectToServerWait and returns true only for a ServerReplyMsg whose reply
        /// is SUCCESS. A null reply or one of any other type gives false. The power, emergency,
        /// enable, disable, monitor and reboot methods below follow the same rule.
        /// </summary>
        public bool SetScanState(bool enabled)
        {
            object resp = socket.SendObjectToServerWait(new ScanStateMsg(enabled));
            if (resp != null && resp is ServerReplyMsg)
            {
                return ((ServerReplyMsg)resp).reply == SERVER_REPLY.SUCCESS;
            }

            return false;
        }

        public bool SetMonitorState(bool enabled)
        {
            object resp = socket.SendObjectToServerWait(new MonitorStateMsg(enabled));
            if (resp != null && resp is ServerReplyMsg)
            {
                return ((ServerReplyMsg)resp).reply == SERVER_REPLY.SUCCESS;
            }
            return false;
        }

        /// <summary>
        /// The XCMP power level is passed straight into PwrStateMsg; the result follows the same
        /// ServerReplyMsg rule as SetScanState.
        /// </summary>
        public bool SetPwrState(mototrbo_lib.XCMP.XCMP_PWR_LEVEL level)
        {
            object resp = socket.SendObjectToServerWait(new PwrStateMsg(level));
            if (resp != null && resp is ServerReplyMsg)
            {
                return ((ServerReplyMsg)resp).reply == SERVER_REPLY.SUCCESS;
            }

            return false;
        }

        public bool SetEmergencyState(bool enabled)
        {
            object resp = socket.SendObjectToServerWait(new EmergencyStateMsg(enabled));
            if (resp != null && resp is ServerReplyMsg)
            {
                return ((ServerReplyMsg)resp).reply == SERVER_REPLY.SUCCESS;
            }

            return false;
        }

        /// <summary>
        /// The duration is converted from seconds to milliseconds in int arithmetic, so 30 becomes
        /// 30000. The message is sent without waiting, so the method returns true even if the
        /// server rejects it.
        /// </summary>
        public bool EmergencyRevert(ushort revertZone, ushort revertChan, int emergTimeSecs, ushort returnZone, ushort returnChan)
        {
            SendEmergencyMsg msg = new SendEmergencyMsg();
            msg.RevertZone = revertZone;
            msg.RevertChan = revertChan;

            msg.ReturnZone = returnZone;
            msg.ReturnChan = returnChan;

            msg.EmergencyTimeMs = emergTimeSecs * 1000;// EmergencyTimeSecs is in milliseconds

            socket.SendObjectToServer(msg);

            return true;
        }

        public bool EnableRadio(User radio)
        {
            object  resp = socket.SendObjectToServerWait(new EnableRadioMsg(radio));
            if (resp != null && resp is ServerReplyMsg)
            {
                return ((ServerReplyMsg)resp).reply == SERVER_REPLY.SUCCESS;
            }

            return false;
        }

        public bool DisableRadio(User radio)
        {
            object resp = socket.SendObjectToServerWait(new DisableRadioMsg(radio));
            if (resp != null && resp is ServerReplyMsg)
            {
                return ((ServerReplyMsg)resp).reply == SERVER_REPLY.SUCCESS;
            }

            return false;
        }

        public bool RemoteMonitorRadio(User radio)
        {
            object resp = socket.SendObjectToServerWait(new RemoteMonitorRadioMsg(radio));
            if (resp != null && resp is ServerReplyMsg)
            {
                return ((ServerReplyMsg)resp).reply == SERVER_REPLY.SUCCESS;
            }

            return false;
        }

        /// <summary>
        /// The result only says whether the server accepted the request.
        /// RemoteCheckRadioResponseMsg is handled separately, in RECV_RemoteCheckRadioResponseMsg,
        /// which raises OnRemoteCheckRadioResponse.
        /// </summary>
        public bool RemoteCheckRadio(User radio)
        {
            String gatewayName = this.GatewayName;

            object resp = socket.SendObjectToServerWait(new RemoteCheckRadioMsg(radio));
            if (resp != null && resp is ServerReplyMsg)
            {
                if (((ServerReplyMsg)resp).reply == SERVER_REPLY.SUCCESS)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The message constructor takes channel first, then zone. The method returns true without
        /// waiting, and Channel and Zone change only when the server sends a ChannelZoneStateMsg
        /// back.
        /// </summary>
        public bool SelectZoneChannel(ushort zone, ushort chan)
        {
            socket.SendObjectToServer(new ChannelZoneStateMsg(chan, zone));
            return true;
        }

        /// <summary>
        /// Sends the restart request without waiting for a reply.
        /// </summary>
        public void ResetRadio()
        {
            socket.SendObjectToServer(new RestartRadioMsg());
            if (socket.IsConnected())
            {   // Locked the Exception.
                // When user access the client through browser and click Restart Radio button,
                // but client will not send the end call message to server.
                // So, when browser disconnect the port, APPs should not to restart and close port.
            }
        }

        /// <summary>
        /// True only for a user flagged isClient whose id equals the logged-in user's id; false
        /// before login or when either user is null.
        /// </summary>
        public bool IsThisClient(User user)
        {
            if (user != null && loginReply != null && loginReply.user != null)
            {
                return user.isClient && user.id == loginReply.user.id;
            }
            return false;
        }
        #endregion

        #region Ping

        /// <summary>
        /// Ring of 100 send times indexed by ping id; the index wraps from 99 back to 0. PingData
        /// advances the same index without recording a time.
        /// </summary>
        private DateTime[] pingHash = new DateTime[100];
        private ushort pingHashIdx = 0;

        /// <summary>
        /// The time is stored in the slot before the message is sent; RECV_PingReplyMsg subtracts
        /// it from the arrival time of the reply carrying the same id.
        /// </summary>
        public void Ping()
        {
            pingHash[pingHashIdx] = DateTime.Now;
            socket.SendObjectToServer(new PingMsg(pingHashIdx));
            pingHashIdx = (ushort)((pingHashIdx + 1) % pingHash.Length);
        }

        #endregion

        #region Sync Ping

        private ushort pingId = 0;
        private ManualResetEvent recvPingEvent = new ManualResetEvent(false);

        /// <summary>
        /// Synchronous round trip: it takes the next id, resets the event before sending so an
        /// earlier signal cannot end the wait, then waits up to 3000 ms. Only an echo carrying the
        /// same id ends the wait, so a late echo of an earlier ping is ignored.
        /// </summary>
        public TimeSpan PingData(bool reply, byte[] data)
        {
            this.pingId = pingHashIdx;
            pingHashIdx = (ushort)((pingHashIdx + 1) % pingHash.Length);
            recvPingEvent.Reset();

            DateTime start = DateTime.Now;
            socket.SendObjectToServer(new PingDataMsg(pingId, reply, data));
            bool ret = recvPingEvent.WaitOne(3000);
            DateTime end = DateTime.Now;
            // No reply within 3 s gives TimeSpan.MaxValue.
            return ret ? end - start : TimeSpan.MaxValue;
        }

        /// <summary>
        /// Only the id of the newest PingData call is honoured; replies for other ids are
        /// discarded.
        /// </summary>
        void RECV_PingDataMsg(SocketConnection sockconn, PingDataMsg msg, ReceiveMessageData<PingDataMsg> args)
        {
            if (pingId == msg.id)
            {
                recvPingEvent.Set();
            }
        }

        #endregion

        void RECV_RemoteDebugMsg(SocketConnection sockconn, RemoteDebugMsg msg, ReceiveMessageData<RemoteDebugMsg> args)
        {
        }

        #region Simul Button

        public void PressButton(mototrbo_lib.XCMP.PUI_ID id, mototrbo_lib.XCMP.PUI_STATE state)
        {
            socket.SendObjectToServer(new PressButtonMsg(id, state));
        }

        #endregion

        #region Get Previous History

        /// <summary>
        /// Sends the query without waiting. The events arrive later as a
        /// GetPreviousHistoryEventsMsg and are raised through OnGetPreviosHistoryEvents. A failure
        /// to send is logged and swallowed.
        /// </summary>
        public void GetPreviousHistoryEvents(DateTime start, uint count, bool searchForward)
        {
            try
            {
                socket.SendObjectToServer(new GetPreviousHistoryEventsMsg(start, count, searchForward, null));
            }
            catch (Exception e)
            {
                FileLog.Error(e.ToString());
            }
        }

        /// <summary>
        /// The reply's data is decompressed, then deserialized into a GWHistoryEvent array and
        /// converted by GetEvents. searchForward is taken from the reply message. Any failure along
        /// the way is logged and no event is raised.
        /// </summary>
        void RECV_GetPreviousHistoryEventsMsg(SocketConnection sockconn, GetPreviousHistoryEventsMsg msg, ReceiveMessageData<GetPreviousHistoryEventsMsg> args)
        {
            try
            {
                GWHistoryEvent[] histArray = (GWHistoryEvent[])DataUtil.Deserialize(DataUtil.Decompress(msg.data));
                if (this.OnGetPreviosHistoryEvents != null)
                    OnGetPreviosHistoryEvents(GetEvents(histArray), msg.searchForward);
            }
            catch (Exception e)
            {
                FileLog.Error(e.ToString());
            }
        }

        /// <summary>
        /// Wraps each gateway event in its client-side type and keeps the input order. Elements of
        /// any type not tested here, and null elements, are skipped. AllowAudio and AllowTexts are
        /// not applied to these results.
        /// </summary>
        private HistoryEvent[] GetEvents(GWHistoryEvent[] list)
        {
            List<HistoryEvent> resp = new List<HistoryEvent>();

            foreach (GWHistoryEvent evt in list)
            {
                if (evt is GWAudioHistoryEvent)
                {
                    resp.Add(new AudioHistoryEvent((GWAudioHistoryEvent)evt));
                }
                else if (evt is GWAudioHistoryEventV2)
                {
                    resp.Add(new AudioHistoryEventV2((GWAudioHistoryEventV2)evt));
                }
                else if (evt is GWTextHistoryEvent)
                {
                    resp.Add(new TextHistoryEvent((GWTextHistoryEvent)evt));
                }
                else if (evt is GWTextHistoryEventV2)
                {
                    resp.Add(new TextHistoryEventV2((GWTextHistoryEventV2)evt));
                }
                else if (evt is GWCallAlertHistoryEvent)
                {
                    resp.Add(new CallAlertHistoryEvent((GWCallAlertHistoryEvent)evt));
                }
                else if (evt is GWCallAlertHistoryEventV2)
                {
                    resp.Add(new CallAlertHistoryEventV2((GWCallAlertHistoryEventV2)evt));
                }
                else if (evt is GWEmergencyHistoryEvent)
                {
                    resp.Add(new EmergencyHistoryEvent((GWEmergencyHistoryEvent)evt));
                }
                else if (evt is GWEmergencyHistoryEventV2)
                {
                    resp.Add(new EmergencyHistoryEventV2((GWEmergencyHistoryEventV2)evt));
                }
            }
            return resp.ToArray();
        }

        #endregion

        #region Remote Gateway Functions

        /// <summary>
        /// Asks the server to disconnect the given user's client session; no reply is awaited.
        /// </summary>
        public void DisconnectClient(User user)
        {
            socket.SendObjectToServer(new DisconnectClientMsg(user));
        }

        public bool RebootGateway()
        {
            object resp = socket.SendObjectToServerWait(new RebootGatewayMsg());
            if (resp != null && resp is ServerReplyMsg)
            {
                return ((ServerReplyMsg)resp).reply == SERVER_REPLY.SUCCESS;
            }

            return false;
        }

        private AutoResetEvent remoteAssistancePortEvent = new AutoResetEvent(false);
        private ushort remoteAssistancePort = 0;

        /// <summary>
        /// Returns the port from a RemoteAssistanceReplyMsg reply, or 0 when the wait returns null
        /// or another type.
        /// </summary>
        public ushort StartRemoteAssistance()
        {
            object resp = socket.SendObjectToServerWait(new RemoteAssistanceMsg());
            if (resp != null && resp is RemoteAssistanceReplyMsg)
            {
                return ((RemoteAssistanceReplyMsg)resp).port;
            }

            return 0;
        }

        public void EnterMenu(mototrbo_lib.XCMP.NAV_MENU_LIST_OPTIONS menu)
        {
            socket.SendObjectToServer(new EnterMenuMsg(menu));
        }

        #endregion

        #region Call Alert

        /// <summary>
        /// Returns the success flag of a CallAlertReplyMsg reply; any other outcome, including no
        /// reply, gives false.
        /// </summary>
        public bool CallAlert(User user)
        {
            object resp = socket.SendObjectToServerWait(new CallAlertMsg(user));
            bool ret = false;
            if (resp != null && resp is CallAlertReplyMsg)
            {
                ret = ((CallAlertReplyMsg)resp).success;
            }

            return ret;
        }
        #endregion

        #region Immediate Location Request

        private OnTransmitStatusChangeDel onTransmitStatusChange = null;

        /// <summary>
        /// Defaults to the blocking form.
        /// </summary>
        public bool ImmediateLocationRequest(User user)
        {
            return ImmediateLocationRequest(user, true);
        }

        /// <summary>
        /// With wait, true only when a ServerReplyMsg with SUCCESS comes back; without wait it
        /// sends and returns true. The position itself arrives later through
        /// RECV_ImmediateLocationResponseMsg.
        /// </summary>
        public bool ImmediateLocationRequest(User user, bool wait)
        {
            FileLog.Debug("TurboVUi_Gateway_Client.ImmediateLocationRequest()");
            if (wait)
            {
                object resp = socket.SendObjectToServerWait(new ImmediateLocationRequestMsg(user));
                bool ret = false;
                if (resp != null && resp is ServerReplyMsg)
                {
                    if (((ServerReplyMsg)resp).reply == SERVER_REPLY.SUCCESS)
                    {
                        ret = true;
                    }
                }

                return ret;
            }
            else
            {
                socket.SendObjectToServer(new ImmediateLocationRequestMsg(user));
                return true;
            }
        }

        void RECV_ImmediateLocationResponseMsg(SocketConnection sockconn, ImmediateLocationResponseMsg msg, ReceiveMessageData<ImmediateLocationResponseMsg> args)
        {
            FileLog.Debug("TurboVUi_Gateway_Client.RECV_ImmediateLocationResponseMsg()");
            if (OnImmediateLocationResponse != null)
                OnImmediateLocationResponse(this, msg);
        }

        #endregion

        #region SendObject

        /// <summary>
        /// Pass-through for messages that have no dedicated method here.
        /// </summary>
        public void SendObject(object obj)
        {
            socket.SendObjectToServer(obj);
        }

        /// <summary>
        /// Returns whatever object the socket reports as the reply; callers check its type, as the
        /// API methods above do.
        /// </summary>
        public object SendObjectWait(object obj, TimeSpan wait)
        {
            return socket.SendObjectToServerWait(obj, wait);
        }

        #endregion

        #region Audio

        /// <summary>
        /// One-shot timer started by TransmitRequest and disposed by RECV_RequestToSendAudioReply,
        /// whether the reply is real or produced by the timeout.
        /// </summary>
        private System.Threading.Timer transferTimeout = null;

        /// <summary>
        /// Identifies the current outgoing stream. It is kept after EndTransmit, and
        /// RECV_AudioStreamEnd compares incoming stream ends against it.
        /// </summary>
        private AudioID sendAudioId = null;
        /// <summary>
        /// Reset to 0 when a request is granted and incremented once per packet actually sent; it
        /// is cast to ushort when sent, so the index wraps after 65535.
        /// </summary>
        private int sendAudioPacketIdx = 0;

        /// <summary>
        /// Optional control passed to most socket registrations; null for the patch client and the
        /// four-argument constructor.
        /// </summary>
        private Control invokeObject = null;

        /// <summary>
        /// Convenience overload that builds the AudioID from the logged-in user and the given
        /// stream id.
        /// </summary>
        public bool TransmitRequest(AUDIO_DIRECTION dir, User user, ushort streamId, OnTransmitStatusChangeDel onTransmitStatusChange)
        {
            return TransmitRequest(dir, user, GetAudioID(streamId), onTransmitStatusChange);
        }

        /// <summary>
        /// Gets the AudioID for the StreamId based on LastUserLogin.
        /// </summary>
        /// <param name="streamId"></param>
        /// <returns></returns>
        public AudioID GetAudioID(ushort streamId)
        {
            // The id combines the current User, so after a new login it reflects the new user,
            // with the stream id and the process-wide ClientUniqueId.
            return new AudioID(this.User, streamId, ClientUniqueId.Id);
        }

        /// <summary>
        /// Sends a request to transmit and moves IDLE to WAITING. True means only that the request
        /// was sent. The grant or refusal arrives later through onTransmitStatusChange. A request
        /// while not IDLE, not logged in, or without a required radio returns false and changes
        /// nothing.
        /// </summary>
        public bool TransmitRequest(AUDIO_DIRECTION dir, User user, AudioID aid, OnTransmitStatusChangeDel onTransmitStatusChange)
        {
            lock (this) // Track State Upon Request and Ensure IDLE
            {
                // && binds tighter than ||: TRANSMIT and CLIENT_LOOPBACK need a connected radio,
                // while CLIENT_TO_SERVER needs only the login.
                if (IsConnected() && 
                    ((dir == AUDIO_DIRECTION.TRANSMIT || dir == AUDIO_DIRECTION.CLIENT_LOOPBACK) && IsRadioConnected ||
                    (dir == AUDIO_DIRECTION.CLIENT_TO_SERVER)))
                {
                    if (sendAudioState == SENDAUDIOSTATE.IDLE)
                    {
                        // Each new request replaces the stored callback, so only the latest
                        // requester is notified.
                        this.onTransmitStatusChange = onTransmitStatusChange;
                        sendAudioState = SENDAUDIOSTATE.WAITING;

                        sendAudioId = aid;
                        // Set Timeout
                        this.ClearTransmitBuffer();
                        socket.SendObjectToServer(new RequestToSendAudioMsg(dir, user, sendAudioId));
                        // The timer starts after the request is sent and fires once after
                        // TransferTimeout milliseconds.
                        this.transferTimeout = new System.Threading.Timer(AsyncAudioTransferTimeout, null, TransferTimeout, Timeout.Infinite);
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Does nothing when already IDLE. Otherwise it sets IDLE first, so TransmitData stops
        /// sending, then tells the server the stream ended and discards any buffered audio.
        /// </summary>
        public void EndTransmit()
        {
            if (this.sendAudioState == SENDAUDIOSTATE.IDLE)
                return;

            this.sendAudioState = SENDAUDIOSTATE.IDLE;
            socket.SendObjectToServer(new AudioStreamEndMsg(sendAudioId));
            this.ClearTransmitBuffer();
        }

        /// <summary>
        /// Discards any audio buffered while waiting for the
        /// reply to a transmit request.
        /// </summary>
        private void ClearTransmitBuffer()
        {
            // Takes the same lock as TransmitData, so the buffer is not replaced in the middle of
            // a write.
            lock (this)
            {
                if (transmitAudioWhileWaiting != null)
                {
                    transmitAudioWhileWaiting.Dispose();
                    transmitAudioWhileWaiting = null;
                }
                this.transmitAudioWhileWaiting = new MemoryStream();
            }
        }

        /// <summary>
        /// While WAITING the PCM is buffered; while TRANSFERING it is sent at once; while IDLE it
        /// is dropped. A 50000-byte call sends chunks of 22048, 22048 and 5904 bytes as consecutive
        /// packet indexes.
        /// </summary>
        public void TransmitData(byte[] pcmData)
        {
            // Under the lock, so the buffer is not replaced or sent while it is written.
            lock (this)
            {
                if (this.sendAudioState == SENDAUDIOSTATE.WAITING)
                {
                    transmitAudioWhileWaiting.Write(pcmData, 0, pcmData.Length);
                }
                else if (this.sendAudioState == SENDAUDIOSTATE.TRANSFERING)
                {
                    int chunkSize = 22048;

                    MemoryStream ms = new MemoryStream(pcmData);
                    while (ms.Position < ms.Length)
                    {
                        byte[] buf = new byte[Math.Min(chunkSize, ms.Length - ms.Position)];
                        int readLength = ms.Read(buf, 0, buf.Length);

                        // Each chunk is encoded separately with the shared compression setting. A
                        // chunk that encodes to null or nothing is not sent and does not use up a
                        // packet index.
                        byte[] audioBytes = ConvertAudio.Encode(sendAudioId, buf, AudioFormatCompression);
                        if (audioBytes != null && audioBytes.Length > 0)
                        {
                            AudioStreamDataMsg audioStreamData = new AudioStreamDataMsg(sendAudioId, (ushort)sendAudioPacketIdx, audioBytes);
                            socket.SendObjectToServer(audioStreamData);

                            // The Tx event receives the unencoded PCM chunk and the same index as
                            // the encoded packet sent to the server.
                            if (OnTxAudioStreamData != null)
                                OnTxAudioStreamData(this, new AudioStreamDataMsg(sendAudioId, (ushort)sendAudioPacketIdx, buf));

                            sendAudioPacketIdx++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Treats a transmit request that got no reply within
        /// TransferTimeout milliseconds as failed.
        /// </summary>
        private void AsyncAudioTransferTimeout(object obj)
        {
            // Runs on a timer thread. It feeds a refused reply with an unknown user and an empty
            // AudioID through the normal reply path, which returns to IDLE and reports RADIO_BUSY.
            // The nested lock(this) in that handler is allowed because Monitor locks are
            // re-entrant.
            lock (this)
            {
                // A reply that came just before the timeout has answered the request already.
                if (sendAudioState == SENDAUDIOSTATE.WAITING)
                    RECV_RequestToSendAudioReply(null, new RequestToSendAudioReplyMsg(false, 0, unchecked((AUDIO_DIRECTION)(-1)), User.CreateUnknownId(), new AudioID()), null);
            }
        }

        /// <summary>
        /// Handles both real replies and the timeout. The timer is disposed first in either case.
        /// State changes only from WAITING, so a reply after a timeout or EndTransmit changes
        /// nothing. Once granted, the begin message goes out before the buffered audio.
        /// </summary>
        void RECV_RequestToSendAudioReply(SocketConnection sockconn, RequestToSendAudioReplyMsg msg, ReceiveMessageData<RequestToSendAudioReplyMsg> args)
        {
            lock (this)
            {
                if (transferTimeout != null)
                {
                    transferTimeout.Dispose();
                    transferTimeout = null;
                }

                if (sendAudioState == SENDAUDIOSTATE.WAITING)
                {
                    if (msg.success)
                    {
                        sendAudioPacketIdx = 0;
                        sendAudioState = SENDAUDIOSTATE.TRANSFERING;
                    }
                    else
                    {
                        sendAudioState = SENDAUDIOSTATE.IDLE;
                    }
                }
            }

            if (sendAudioState == SENDAUDIOSTATE.TRANSFERING)
            {
                // Only CLIENT_TO_SERVER maps to ClientToServer; every other granted direction is
                // announced as Duplex.
                AudioStreamType dir = (msg.audioDir == AUDIO_DIRECTION.CLIENT_TO_SERVER ? AudioStreamType.ClientToServer : AudioStreamType.Duplex);
                // Sample rate and bit depth come from the global audio settings, narrowed to
                // ushort; compression is the shared static setting.
                PCMAudioFormat audioFormat = new PCMAudioFormat((ushort)Shared.GlobalAudioSettings.AudioSettings.SamplesPerSecond, (ushort)Shared.GlobalAudioSettings.AudioSettings.BitsPerSample, AudioFormatCompression);
                socket.SendObjectToServer(new AudioStreamBeginMsg(sendAudioId, audioFormat, dir, msg.toUser, User, 0, CrossMuteId));

                // TransmitData takes the lock again and, with the state now TRANSFERING, sends the
                // buffered PCM as packets from index 0.
                TransmitData(transmitAudioWhileWaiting.ToArray());
            }

            // Every outcome other than TRANSFERING, including a timeout or server refusal, is
            // reported as RADIO_BUSY.
            if (onTransmitStatusChange != null)
                onTransmitStatusChange((sendAudioState == SENDAUDIOSTATE.TRANSFERING ?
                    TRANSMIT_STATUS_CHANGE.SUCCESS :
                    TRANSMIT_STATUS_CHANGE.RADIO_BUSY));
        }

        #endregion

        #region Patch

        public void CreatePatch()
        {
        }

        #endregion

        #region History Audio

        /// <summary>
        /// Asks the server to stream a recorded call from the given position. Playback state and
        /// data come back as HistoryAudioFileStateChangeMsg and HistoryAudioFileDataMsg.
        /// </summary>
        public void PlayAudioHistoryEvent(AudioID aid, float pos)
        {
            socket.SendObjectToServer(new HistoryAudioFileStartMsg(aid, pos));
        }

        public void StopAudioHistoryEvent()
        {
            socket.SendObjectToServer(new HistoryAudioFileStopMsg());
        }

        public bool IsAudioHistoryEventPlaying()
        {
            return isAudioHistoryEventPlaying;
        }

        private bool isAudioHistoryEventPlaying = false;
        private float audioHistoryEventPos = 0;

        /// <summary>
        /// PLAYING starts playback on the shared AudioManager with the format from the message; any
        /// other state ends playback for that id. The playing flag and position are stored before
        /// the event is raised.
        /// </summary>
        void RECV_HistoryAudioFileStateChangeMsg(SocketConnection sockconn, HistoryAudioFileStateChangeMsg msg, ReceiveMessageData<HistoryAudioFileStateChangeMsg> args)
        {
            isAudioHistoryEventPlaying = msg.state == FILESTREAMERSTATE.PLAYING;
            audioHistoryEventPos = msg.pos;

            if (msg.state == FILESTREAMERSTATE.PLAYING)
            {
                AudioManager.BeginAudio(msg.audioId, msg.audioFormat, true, this, 0, 0, false);
            }
            else
            {
                AudioManager.EndAudio(msg.audioId);
            }

            if (OnHistoryAudioFileStateChange != null)
                OnHistoryAudioFileStateChange(isAudioHistoryEventPlaying, audioHistoryEventPos);
        }

        /// <summary>
        /// The format is looked up by stream id; if BeginAudio has not registered it, the packet is
        /// dropped. The data is decoded with that stream's compression and queued by packet number.
        /// Exceptions are swallowed so one bad packet does not stop playback.
        /// </summary>
        void RECV_HistoryAudioFileDataMsg(SocketConnection sockconn, HistoryAudioFileDataMsg msg, ReceiveMessageData<HistoryAudioFileDataMsg> args)
        {
            try
            {
                PCMAudioFormat audioFormat = AudioManager.GetAudioFormat(msg.aid);
                if (audioFormat != null)
                {
                    byte[] rawAudio = ConvertAudio.Decode(msg.aid, msg.data, audioFormat.compression);

                    AudioManager.AddToPlaybackStream(msg.aid, rawAudio, msg.packetNumber);
                    audioHistoryEventPos = msg.pos;


                    if (OnHistoryAudioFileStateChange != null)
                        OnHistoryAudioFileStateChange(isAudioHistoryEventPlaying, audioHistoryEventPos);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Recv Audio

        /// <summary>
        /// When AllowAudio is false, playback is not started and the begin event is not raised.
        /// Cross-mute id and sender id and client flag go to the audio manager.
        /// </summary>
        void RECV_AudioStreamBegin(SocketConnection sockconn, AudioStreamBeginMsg msg, ReceiveMessageData<AudioStreamBeginMsg> args)
        {
            FileLog.Debug("TurboVUi_Gateway_Client.RECV_AudioStreamBegin: " + msg.aid);
            if (AllowAudio)
            {
                AudioManager.BeginAudio(msg.aid, msg.audioFormat, true, this, msg.crossMuteId, msg.fromUser.id, msg.fromUser.isClient);
                if (this.OnRxAudioStreamBegin != null)
                    OnRxAudioStreamBegin(this, msg);
            }
        }

        /// <summary>
        /// Decodes with the compression registered for this stream at begin. Data for a stream with
        /// no registered format is ignored. The Rx event gets the decoded PCM, not the received
        /// bytes.
        /// </summary>
        void RECV_AudioStreamData(SocketConnection sockconn, AudioStreamDataMsg msg, ReceiveMessageData<AudioStreamDataMsg> args)
        {
            if (AllowAudio)
            {
                PCMAudioFormat audioFormat = AudioManager.GetAudioFormat(msg.aid);
                if (audioFormat != null)
                {
                    byte[] rawAudio = ConvertAudio.Decode(msg.aid, msg.data, audioFormat.compression);

                    AudioManager.AddToPlaybackStream(msg.aid, rawAudio, msg.idx);
                    if (this.OnRxAudioStreamData != null)
                        OnRxAudioStreamData(this, new AudioStreamDataMsg(msg.aid, msg.idx, rawAudio));
                }
            }
        }

        /// <summary>
        /// Ends playback. When the id is this client's own stream, still TRANSFERING, the server
        /// ended the transmission: the callback is captured before EndTransmit, which sends the end
        /// message back and returns to IDLE, and it then gets SERVER_END.
        /// </summary>
        void RECV_AudioStreamEnd(SocketConnection sockconn, AudioStreamEndMsg msg, ReceiveMessageData<AudioStreamEndMsg> args)
        {
            FileLog.Debug("TurboVUi_Gateway_Client.RECV_AudioStreamEnd: " + msg.aid);
            if (AllowAudio)
                AudioManager.EndAudio(msg.aid);
            //Received from Server: the end of our own transmission counts even with AllowAudio off
            if (sendAudioId != null && msg.aid == sendAudioId)
            {
                if (sendAudioState == SENDAUDIOSTATE.TRANSFERING)
                {
                    OnTransmitStatusChangeDel cb = onTransmitStatusChange;
                    this.EndTransmit();

                    if (cb != null)
                        cb(TRANSMIT_STATUS_CHANGE.SERVER_END);
                }
            }


            if (AllowAudio && this.OnRxAudioStreamEnd != null)
                OnRxAudioStreamEnd(this, msg);
        }

        #endregion

        #region Recv Reply

        /// <summary>
        /// The property setter raises OnRadioConnect only if the value changed.
        /// </summary>
        void RECV_RadioStateChangeMsg(SocketConnection sockconn, RadioStateChangeMsg msg, ReceiveMessageData<RadioStateChangeMsg> args)
        {
            IsRadioConnected = msg.connected;
        }

        #region V1 Display

        /// <summary>
        /// Last V1 message received for the top and bottom regions, with their timestamps.
        /// </summary>
        public RadioDisplayMsg TopDisplay = new RadioDisplayMsg();
        public RadioDisplayMsg BottomDisplay = new RadioDisplayMsg();
        private DateTime lastTopDisplay = DateTime.MinValue;
        private DateTime lastBottomDisplay = DateTime.MinValue;
        /// <summary>
        /// Current V1 display lines keyed by region number; lines are delivered in ascending key
        /// order.
        /// </summary>
        private Dictionary<int, RadioDisplayLineMsg> displayHash = new Dictionary<int, RadioDisplayLineMsg>();
        /// <summary>
        /// Switched to Version2 by the first RadioDisplay2Msg and back to Version1 by ResetState;
        /// while Version2, V1 display messages are ignored.
        /// </summary>
        private UseDisplayMsgType useDisplayMsgType = UseDisplayMsgType.Version1;

        /// <summary>
        /// Builds display lines from V1 messages. Font size and alignment default to MEDIUM and
        /// LEFT when the message value matches none of the cases. A TOP line is held until a BOTTOM
        /// line arrives: TOP "A" then BOTTOM "B" raises one event with both lines.
        /// </summary>
        void RECV_DisplayChangeMsg(SocketConnection sockconn, RadioDisplayMsg msg, ReceiveMessageData<RadioDisplayMsg> args)
        {
            if (useDisplayMsgType == UseDisplayMsgType.Version1)
            {
                if (msg.region == DISPLAY_REGION.TOP)
                {
                    TopDisplay = msg;
                    lastTopDisplay = msg.timestamp;
                }
                else if (msg.region == DISPLAY_REGION.BOTTOM)
                {
                    BottomDisplay = msg;
                    lastBottomDisplay = msg.timestamp;
                }
                TextSize fontSize = TextSize.MEDIUM;
                TextAlign fontAlign = TextAlign.LEFT;

                RadioDisplayStyleFlagsMsgEnum flags = 0;

                if (msg.FontBold == true)
                    flags |= RadioDisplayStyleFlagsMsgEnum.FONT_BOLD;
                if (msg.Inverted == true)
                    flags |= RadioDisplayStyleFlagsMsgEnum.INVERTED;

                if (msg.FontSize == XCMP.TEXT_SIZE.SMALL)
                    fontSize = TextSize.SMALL;
                if (msg.FontSize == XCMP.TEXT_SIZE.MEDIUM)
                    fontSize = TextSize.MEDIUM;
                if (msg.FontSize == XCMP.TEXT_SIZE.LARGE)
                    fontSize = TextSize.LARGE;

                if (msg.FontAlign == XCMP.TEXT_ALIGN.LEFT)
                    fontAlign = TextAlign.LEFT;
                if (msg.FontAlign == XCMP.TEXT_ALIGN.CENTER)
                    fontAlign = TextAlign.CENTER;
                if (msg.FontAlign == XCMP.TEXT_ALIGN.RIGHT)
                    fontAlign = TextAlign.RIGHT;

                // A top or region-less line starts a new display
                if (msg.region == XCMP.DISPLAY_REGION.TOP || msg.region == XCMP.DISPLAY_REGION.NONE)
                {
                    this.displayHash.Clear();
                }
                else
                {
                    // A top or bottom line drops any stored region-less line, so it is never
                    // delivered mixed with region lines.
                    this.displayHash.Remove((int)XCMP.DISPLAY_REGION.NONE);
                }

                RadioDisplayLineMsg line =
                    new RadioDisplayLineMsg(msg.PlainText, new RadioDisplayStyleMsg(fontSize, fontAlign, flags));
                displayHash[(int)msg.region] = line;

                // Deliver the message
                if (msg.region == XCMP.DISPLAY_REGION.NONE || msg.region == XCMP.DISPLAY_REGION.BOTTOM)
                {
                    if (OnDisplayChange != null)
                    {
                        OnDisplayChange(
                            (from d in displayHash
                             orderby d.Key
                             select d.Value).ToArray()
                            );
                    }
                }
            }
        }

        /// <summary>
        /// The first V2 message turns off V1 handling for the rest of the session; its lines are
        /// passed through unchanged.
        /// </summary>
        void RECV_RadioDisplay2Msg(SocketConnection sockconn, RadioDisplay2Msg msg, ReceiveMessageData<RadioDisplay2Msg> args)
        {
            useDisplayMsgType = UseDisplayMsgType.Version2;

            if (OnDisplayChange != null)
            {
                OnDisplayChange(msg.lines);
            }
        }

        #endregion

        /// <summary>
        /// With AllowAudio false the message is ignored entirely, so CallDirection keeps its last
        /// value.
        /// </summary>
        void RECV_CallStatusChangeMsg(SocketConnection sockconn, CallStatusChangeMsg msg, ReceiveMessageData<CallStatusChangeMsg> args)
        {
            if (AllowAudio)
            {
                callDirection = msg.dir;
                if (OnCallStatusChange != null)
                {
                    OnCallStatusChange(this, msg.dir, msg.toUser, msg.fromUser, msg.group, msg.priority);
                }
            }
        }

        void RECV_IndicatorUpdateMsg(SocketConnection sockconn, IndicatorUpdateMsg msg, ReceiveMessageData<IndicatorUpdateMsg> args)
        {
            if (OnIndicatorUpdate != null)
                OnIndicatorUpdate(msg.ind_id, msg.state);
        }

        /// <summary>
        /// Pairs ids with states by index up to the shorter array: three ids and two states raise
        /// two events.
        /// </summary>
        void RECV_IndicatorsUpdateMsg(SocketConnection sockconn, IndicatorsUpdateMsg msg, ReceiveMessageData<IndicatorsUpdateMsg> args)
        {
            if (OnIndicatorUpdate != null)
            {
                int n = msg.ind_id.Length < msg.state.Length ? msg.ind_id.Length : msg.state.Length;
                for (int i = 0; i < n; i++)
                {
                    OnIndicatorUpdate(msg.ind_id[i], msg.state[i]);
                }
            }
        }

        /// <summary>
        /// Only notifies; no local state changes.
        /// </summary>
        void RECV_CallAlertMsg(SocketConnection sockconn, CallAlertMsg msg, ReceiveMessageData<CallAlertMsg> args)
        {
            if (AllowRecvCallAlert)
            {
                FileLog.Debug("TurboVUi_Gateway_Client.RECV_CallAlertMsg: " + msg.user);

                // Just Notifications
                if (OnCallAlert != null)
                    OnCallAlert(this, msg.user);
            }
        }

        void RECV_ExitCallAlertMsg(SocketConnection sockconn, ExitCallAlertMsg msg, ReceiveMessageData<ExitCallAlertMsg> args)
        {
            // Just Notifications
            if (OnExitCallAlert != null)
                OnExitCallAlert();
        }

        void RECV_ReceiveTextMsg(SocketConnection sockconn, ReceiveTextMsg msg, ReceiveMessageData<ReceiveTextMsg> args)
        {
            FileLog.Debug("TurboVUi_Gateway_Client.RECV_ReceiveTextMsg");
            if (AllowTexts)
            {
                if (this.OnReceiveTextMessage != null)
                    OnReceiveTextMessage(this, msg.user, msg.text, msg.dateTime);
            }
        }

        void RECV_OnSendTextMsg(SocketConnection sockconn, OnSendTextMsg msg, ReceiveMessageData<OnSendTextMsg> args)
        {
            FileLog.Debug("TurboVUi_Gateway_Client.RECV_OnSendTextMsg");
            if (AllowTexts)
            {
                if (this.OnSentTextMessage != null)
                    OnSentTextMessage(this, msg.fromUser, msg.toUser, msg.tmsid, msg.text, msg.dateTime);
            }
        }

        /// <summary>
        /// The server's list replaces the local one as a whole, under the same lock PCUsers uses.
        /// </summary>
        void RECV_PCUserExAvailableMsg(SocketConnection sockconn, PCUserExAvailableMsg msg, ReceiveMessageData<PCUserExAvailableMsg> args)
        {
            lock (pcUsers)
            {
                pcUsers.Clear();
                pcUsers.AddRange(msg.users);
            }
        }

        /// <summary>
        /// Raises one event per status entry. An exception from a handler is swallowed for that
        /// entry, so the remaining entries are still delivered.
        /// </summary>
        void RECV_UserStatusChangeMsg(SocketConnection sockconn, UserStatusChangeMsg msg, ReceiveMessageData<UserStatusChangeMsg> args)
        {
            if (this.OnChangeUserStatus != null)
            {
                foreach (UserAvailabilityStruct s in msg.status)
                {
                    try
                    {
                        OnChangeUserStatus(this, s, msg.isDataCurrent);
                    }
                    catch { }
                }
            }
        }

        void RECV_UserStatusChangeMsgV2(SocketConnection sockconn, UserStatusChangeMsgV2 msg, ReceiveMessageData<UserStatusChangeMsgV2> args)
        {
            if (this.OnChangeUserStatus != null)
            {
                foreach (UserAvailabilityStructV2 s in msg.status)
                {
                    try
                    {
                        OnChangeUserStatus(this, s, msg.isDataCurrent);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Matches by id only; any other fields of the users are not compared.
        /// </summary>
        bool HasUser(User user, User[] list)
        {
            foreach (User u in list)
            {
                if (user.id == u.id)
                    return true;
            }
            return false;
        }

        void RECV_AckTextMsg(SocketConnection sockconn, AckTextMsg msg, ReceiveMessageData<AckTextMsg> args)
        {
            if (this.OnAckTextMessage != null)
            {
                OnAckTextMessage(this, msg.tmsid, msg.success);
            }
        }

        void RECV_ScanStateMsg(SocketConnection sockconn, ScanStateMsg msg, ReceiveMessageData<ScanStateMsg> args)
        {
            if (OnScanStateChange != null)
                OnScanStateChange(msg.enabled);
        }

        void RECV_MonitorStateMsg(SocketConnection sockconn, MonitorStateMsg msg, ReceiveMessageData<MonitorStateMsg> args)
        {
            if (OnMonitorStateChange != null)
                OnMonitorStateChange(msg.enabled);
        }

        /// <summary>
        /// V1 history events are wrapped in their client-side type and passed through the
        /// AllowAudio and AllowTexts filter before being raised.
        /// </summary>
        void RECV_AudioHistoryEvent(SocketConnection sockconn, GWAudioHistoryEvent e, ReceiveMessageData<GWAudioHistoryEvent> args)
        {
            RECV_HistoryEvent(new AudioHistoryEvent(e));
        }

        void RECV_TextHistoryEvent(SocketConnection sockconn, GWTextHistoryEvent e, ReceiveMessageData<GWTextHistoryEvent> args)
        {
            RECV_HistoryEvent(new TextHistoryEvent(e));
        }

        void RECV_EmergencyHistoryEvent(SocketConnection sockconn, GWEmergencyHistoryEvent e, ReceiveMessageData<GWEmergencyHistoryEvent> args)
        {
            RECV_HistoryEvent(new EmergencyHistoryEvent(e));
        }

        /// <summary>
        /// Call-alert history is dropped by AllowRecvCallAlert before the general filter runs.
        /// </summary>
        void RECV_CallAlertHistoryEvent(SocketConnection sockconn, GWCallAlertHistoryEvent e, ReceiveMessageData<GWCallAlertHistoryEvent> args)
        {
            if (AllowRecvCallAlert)
                RECV_HistoryEvent(new CallAlertHistoryEvent(e));
        }

        void RECV_HistoryEvent(HistoryEvent e)
        {
            if (IsHistoryEventAllowed(e))
            {
                if (this.OnHistoryEvent != null)
                    OnHistoryEvent(this, e);
            }
        }

        /// <summary>
        /// Wraps the removed event's data in a plain HistoryEvent for the handlers.
        /// </summary>
        void RECV_RemoveHistoryEvent(SocketConnection sockconn, RemoveHistoryEventMsg historyEvent, ReceiveMessageData<RemoveHistoryEventMsg> args)
        {
            if (OnRemoveHistoryEvent != null)
                OnRemoveHistoryEvent(new HistoryEvent(historyEvent.historyEvent));
        }

        /// <summary>
        /// A base-station recipient is replaced with this client's user before wrapping. The text
        /// and call-alert handlers below do the same, while the emergency and GPS handlers leave
        /// the recipient alone.
        /// </summary>
        void RECV_AudioHistoryEventV2(SocketConnection sockconn, GWAudioHistoryEventV2 e, ReceiveMessageData<GWAudioHistoryEventV2> args)
        {
            ReplaceBaseUserWithClientUser(ref e.toUser);
            RECV_HistoryEventV2(new AudioHistoryEventV2(e));
        }

        void RECV_TextHistoryEventV2(SocketConnection sockconn, GWTextHistoryEventV2 e, ReceiveMessageData<GWTextHistoryEventV2> args)
        {
            ReplaceBaseUserWithClientUser(ref e.toUser);
            RECV_HistoryEventV2(new TextHistoryEventV2(e));
        }

        void RECV_EmergencyHistoryEventV2(SocketConnection sockconn, GWEmergencyHistoryEventV2 e, ReceiveMessageData<GWEmergencyHistoryEventV2> args)
        {
            RECV_HistoryEventV2(new EmergencyHistoryEventV2(e));
        }

        void RECV_CallAlertHistoryEventV2(SocketConnection sockconn, GWCallAlertHistoryEventV2 e, ReceiveMessageData<GWCallAlertHistoryEventV2> args)
        {
            ReplaceBaseUserWithClientUser(ref e.toUser);
            RECV_HistoryEventV2(new CallAlertHistoryEventV2(e));
        }

        /// <summary>
        /// Telemetry history skips IsHistoryEventAllowed and OnHistoryEventV2 and is raised on its
        /// own event.
        /// </summary>
        void RECV_TelemetryHistoryEventV2(SocketConnection sockconn, GWTelemetryHistoryEventV2 e, ReceiveMessageData<GWTelemetryHistoryEventV2> args)
        {
            if (this.OnTelemetryEventV2 != null)
                OnTelemetryEventV2(this, new TelemetryHistoryEventV2(e));
        }

        void RECV_GPSHistoryEventV2(SocketConnection sockconn, GWGPSHistoryEventV2 e, ReceiveMessageData<GWGPSHistoryEventV2> args)
        {
            RECV_HistoryEventV2(new GPSHistoryEventV2(e));
        }

        /// <summary>
        /// Passed by ref so the field on the caller's event object is replaced when the user is
        /// flagged isBase.
        /// </summary>
        void ReplaceBaseUserWithClientUser(ref User user)
        {
            if (user.isBase)
            {
                user = this.User;
            }
        }

        /// <summary>
        /// The sender is replaced only after the event passes the filter and before handlers see
        /// it.
        /// </summary>
        void RECV_HistoryEventV2(HistoryEventV2 e)
        {
            if (IsHistoryEventAllowed(e))
            {
                ReplaceBaseUserWithClientUser(ref e.user);
                if (this.OnHistoryEventV2 != null)
                    OnHistoryEventV2(this, e);
            }
        }

        /// <summary>
        /// Null is rejected; audio events are rejected when AllowAudio is false and text events
        /// when AllowTexts is false. Every other kind, such as emergency, call alert or GPS,
        /// passes. V2 events reach here through their conversion to HistoryEvent.
        /// </summary>
        bool IsHistoryEventAllowed(HistoryEvent evt)
        {
            if (evt == null)
                return false;
            else if (!AllowAudio &&
                (evt is AudioHistoryEvent ||
                evt is AudioHistoryEventV2))
            {
                return false;
            }
            else if (!AllowTexts &&
                (evt is TextHistoryEvent ||
                evt is TextHistoryEventV2))
            {
                return false;
            }
            else
                return true;
        }

        void RECV_EmergencyStateMsg(SocketConnection sockconn, EmergencyStateMsg msg, ReceiveMessageData<EmergencyStateMsg> args)
        {
            if (OnEmergencyStateChange != null)
            {
                OnEmergencyStateChange(msg.enabled);
            }
        }

        void RECV_EmergencyReceiveMsg(SocketConnection sockconn, EmergencyReceiveMsg msg, ReceiveMessageData<EmergencyReceiveMsg> args)
        {
            FileLog.Debug("TurboVUi_Gateway_Client.RECV_EmergencyReceiveMsg");
            if (OnEmergencyReceive != null)
            {
                OnEmergencyReceive(this, msg.user);
            }
        }

        void RECV_PwrStateMsg(SocketConnection sockconn, PwrStateMsg msg, ReceiveMessageData<PwrStateMsg> args)
        {
            if (OnPwrStateChange != null)
                OnPwrStateChange(msg.level);
        }

        /// <summary>
        /// Stores the new numbers first, so ChannelType in the event is computed from them against
        /// the current zone table.
        /// </summary>
        void RECV_ChannelZoneStateMsg(SocketConnection sockconn, ChannelZoneStateMsg msg, ReceiveMessageData<ChannelZoneStateMsg> args)
        {
            this.Channel = msg.chan;
            this.Zone = msg.zone;
            if (OnChannelZoneStateChange != null)
                OnChannelZoneStateChange(this.Channel, this.Zone, ChannelType);
        }

        /// <summary>
        /// Captures the channel type before swapping the zone table. If the new table gives the
        /// current channel a different type, OnChannelZoneStateChange is raised too, with unchanged
        /// numbers. Before the first update the table is empty and the type is INVALID, so the
        /// first table raises it whenever the current channel resolves.
        /// </summary>
        void RECV_ChannelZoneNameUpdateMsg(SocketConnection sockconn, ChannelZoneNameUpdateMsg msg, ReceiveMessageData<ChannelZoneNameUpdateMsg> args)
        {
            CHANNEL_TYPE chanType0 = ChannelType;
            lock (ZonesLock)
            {
                this.Zones = msg.zones;
            }
            if (OnChannelZoneNameUpdate != null)
                OnChannelZoneNameUpdate(msg.zones);

            if (chanType0 != ChannelType)
            {
                if (OnChannelZoneStateChange != null)
                    OnChannelZoneStateChange(this.Channel, this.Zone, ChannelType);
            }
        }

        /// <summary>
        /// Stores the port and signals remoteAssistancePortEvent.
        /// </summary>
        void RECV_RemoteAssistanceReplyMsg(SocketConnection sockconn, RemoteAssistanceReplyMsg msg, ReceiveMessageData<RemoteAssistanceReplyMsg> args)
        {
            remoteAssistancePort = msg.port;
            remoteAssistancePortEvent.Set();
        }

        /// <summary>
        /// Round-trip time from the send time stored for the echoed id to now.
        /// </summary>
        void RECV_PingReplyMsg(SocketConnection sockconn, PingReplyMsg msg, ReceiveMessageData<PingReplyMsg> args)
        {
            TimeSpan ts = DateTime.Now - pingHash[msg.id];
            if (OnPingReply != null)
                OnPingReply(ts);
        }

        /// <summary>
        /// The baseline pair is recorded together. Local time is taken in UTC, matching the UTC
        /// subtraction in GatewayTime.
        /// </summary>
        void RECV_UpdateGatewayTimeMsg(SocketConnection sockconn, UpdateGatewayTimeMsg msg, ReceiveMessageData<UpdateGatewayTimeMsg> args)
        {
            gatewayStartTime = msg.dateTime;
            localStartTime = DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// The flag is set before Disconnect, so socket_OnDisconnect reports the disconnect as
        /// expired.
        /// </summary>
        void RECV_ExitClientApplicationMsg(SocketConnection sockconn, ExitClientApplicationMsg msg, ReceiveMessageData<ExitClientApplicationMsg> args)
        {
            FileLog.Debug("TurboVUi_Gateway_Client.RECV_ExitClientApplicationMsg: Trial Expired");
            trialHasExpired = true;
            Disconnect();
        }

        void RECV_GatewayNameMsg(SocketConnection sockconn, GatewayNameMsg msg, ReceiveMessageData<GatewayNameMsg> args)
        {
            this.GatewayName = msg.name;
            if (OnGatewayNameUpdate != null)
                OnGatewayNameUpdate(msg.name);
        }

        /// <summary>
        /// Copies the fields into the existing FirmwareVersion object rather than replacing it, so
        /// references held elsewhere see the update.
        /// </summary>
        void RECV_RadioFirmwareVersMsg(SocketConnection sockconn, RadioFirmwareVersMsg msg, ReceiveMessageData<RadioFirmwareVersMsg> args)
        {
            this.RadioFirmwareVersion.major = msg.version.major;
            this.RadioFirmwareVersion.minor = msg.version.minor;
            this.RadioFirmwareVersion.build = msg.version.build;
        }

        void RECV_RemoteCheckRadioResponseMsg(SocketConnection sockconn, RemoteCheckRadioResponseMsg msg, ReceiveMessageData<RemoteCheckRadioResponseMsg> args)
        {
            if (OnRemoteCheckRadioResponse != null)
            {
                OnRemoteCheckRadioResponse(msg.user, msg.success);
            }
        }

        /// <summary>
        /// Reset to 0 by ResetState at each connect and disconnect.
        /// </summary>
        void RECV_GatewayRadioIdMsg(SocketConnection sockconn, GatewayRadioIdMsg msg, ReceiveMessageData<GatewayRadioIdMsg> args)
        {
            GatewayRadioId = msg.radioId;
        }

        void RECV_ClientNotifyMsg(SocketConnection sockconn, ClientNotifyMsg msg, ReceiveMessageData<ClientNotifyMsg> args)
        {
            if (OnNotifyMessage != null)
                OnNotifyMessage(this, msg.msg);
        }

        void RECV_TelemetryMsg(SocketConnection sockconn, TelemetryMsg msg, ReceiveMessageData<TelemetryMsg> args)
        {
            if (OnReceiveTelemetry != null)
                OnReceiveTelemetry(this, msg);
        }

        /// <summary>
        /// The instance event is raised first, then the static one shared by all instances.
        /// </summary>
        void RECV_LocationMsg(SocketConnection sockconn, LocationMsg msg, ReceiveMessageData<LocationMsg> args)
        {
            if (OnReceiveLocation != null)
                OnReceiveLocation(this, msg);
            if (OnAnyReceiveLocation != null)
                OnAnyReceiveLocation(this, msg);
        }

        void RECV_CallStatsMsg(SocketConnection sockconn, CallStatsMsg msg, ReceiveMessageData<CallStatsMsg> args)
        {
            if (OnEndCallStats != null)
                OnEndCallStats(this, msg);
        }

        void RECV_ARSDataMsg(SocketConnection sockconn, ARSDataMsg msg, ReceiveMessageData<ARSDataMsg> args)
        {
            if (OnARSDataMsg != null)
            {
                OnARSDataMsg(this, msg);
            }
        }

        void RECV_GPSDataMsg(SocketConnection sockconn, GPSDataMsg msg, ReceiveMessageData<GPSDataMsg> args)
        {
            if (OnGPSDataMsg != null)
            {
                OnGPSDataMsg(this, msg);
            }
        }

        /// <summary>
        /// Last patch update received; ResetState does not clear it.
        /// </summary>
        public PatchUpdateMsg CurrentPatch { get; private set; }
        void RECV_PatchUpdateMsg(SocketConnection sockconn, PatchUpdateMsg msg, ReceiveMessageData<PatchUpdateMsg> args)
        {
            CurrentPatch = msg;
            if (OnPatchUpdated != null)
            {
                OnPatchUpdated(this, msg.PatchId, msg.Ips);
            }
        }
        #endregion
    }
}
