// Stands in for the radio gateway server that TurboVUi clients log in to. It listens on loopback,
// answers each client request with the reply the client expects, relays texts, call alerts
// and audio between connected clients, keeps the history (texts, call alerts, emergencies, audio),
// answers history queries, plays recorded audio back and pushes server messages on typed
// commands (Execute).
// It is not a licence server and decides nothing about licences: every login succeeds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AsyncSocket;
using mototrbo_lib.XCMP;
using TurboVUi;

namespace Gateway
{
    public class GatewayStandIn
    {
        private class Client
        {
            public SocketConnection conn;
            public User user;
            public string login;
        }

        private Dictionary<Type, Action<Client, SocketMessage>> handlers = new Dictionary<Type, Action<Client, SocketMessage>>();
        private List<Client> clients = new List<Client>();
        private List<User> knownClients = new List<User>();
        private User[] radios;
        private Zone[] zones;
        private TcpListener listener;
        private uint nextClientId = 1;
        private ushort nextTmsId = 1;
        private uint upgradeSize, upgradeReceived, upgradeBlocks;

        public GatewayStandIn(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            radios = new User[] { Radio(101, "Truck 1"), Radio(102, "Truck 2"), Radio(103, "Base"), User.CreateDigitalGroupId(1, "Talk Group 1") };
            zones = new Zone[] { MakeZone("Zone 1", "Dispatch", "Ops", "Analog 1"), MakeZone("Zone 2", "Talk Around", "Yard") };

            handlers[typeof(LoginRequest)] = Login;
            handlers[typeof(ScanStateMsg)] = SetState;
            handlers[typeof(MonitorStateMsg)] = SetState;
            handlers[typeof(PwrStateMsg)] = SetState;
            handlers[typeof(EmergencyStateMsg)] = SetState;
            handlers[typeof(EnableRadioMsg)] = Success;
            handlers[typeof(DisableRadioMsg)] = Success;
            handlers[typeof(RemoteMonitorRadioMsg)] = Success;
            handlers[typeof(RebootGatewayMsg)] = Success;
            handlers[typeof(RemoteCheckRadioMsg)] = (c, m) =>
            {
                Success(c, m);
                SendTo(c, new RemoteCheckRadioResponseMsg { user = ((RemoteCheckRadioMsg)m.body).user, success = true });
            };
            handlers[typeof(ImmediateLocationRequestMsg)] = (c, m) =>
            {
                Success(c, m);
                SendTo(c, new ImmediateLocationResponseMsg { user = ((ImmediateLocationRequestMsg)m.body).user, success = true, latitude = 52.37f, longitude = 4.89f, speed = 12.5f });
            };
            handlers[typeof(CallAlertMsg)] = CallAlert;
            handlers[typeof(SendTextMsg)] = Text;
            handlers[typeof(RemoteAssistanceMsg)] = (c, m) => Reply(c, m, new RemoteAssistanceReplyMsg { port = 5900 });
            handlers[typeof(ServerUpgradeMsg)] = Upgrade;
            handlers[typeof(ChannelZoneStateMsg)] = (c, m) => Broadcast(m.body, null);
            handlers[typeof(PingMsg)] = (c, m) => SendTo(c, new PingReplyMsg { id = ((PingMsg)m.body).id });
            handlers[typeof(PingDataMsg)] = (c, m) =>
            {
                if (((PingDataMsg)m.body).reply)
                    SendTo(c, m.body);
            };
            handlers[typeof(DisconnectClientMsg)] = (c, m) =>
            {
                Client d = FindClient(((DisconnectClientMsg)m.body).user);
                if (d != null)
                    d.conn.Close();
            };
            RegisterAudioHistoryHandlers();
        }

        private static User Radio(uint id, string name)
        {
            return new User { id = id, name = name, isMototrboRadio = true };
        }

        private static Zone MakeZone(string name, params string[] channels)
        {
            return new Zone { name = name, channels = channels.Select(n => new Channel { name = n, type = n.StartsWith("Analog") ? CHANNEL_TYPE.ANALOG : CHANNEL_TYPE.DIGITAL }).ToArray() };
        }

        public void Start()
        {
            listener.Start();
            Thread t = new Thread(AcceptLoop);
            t.IsBackground = true;
            t.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                foreach (Client c in clients)
                    c.conn.Close();
            }
        }

        private void AcceptLoop()
        {
            while (true)
            {
                Socket s;
                try
                {
                    s = listener.AcceptSocket();
                }
                catch (Exception)
                {
                    return;
                }
                Client c = new Client { conn = new SocketConnection(s) };
                Thread t = new Thread(() => ReadLoop(c));
                t.IsBackground = true;
                t.Start();
            }
        }

        private void ReadLoop(Client c)
        {
            SocketMessage m;
            while ((m = c.conn.Receive()) != null)
            {
                Action<Client, SocketMessage> handler;
                if (!handlers.TryGetValue(m.body.GetType(), out handler))
                {
                    Log("not handled: " + m.body.GetType().Name);
                    continue;
                }
                try
                {
                    handler(c, m);
                }
                catch (Exception e)
                {
                    Log(m.body.GetType().Name + ": " + e.Message);
                }
            }
            c.conn.Close();
            bool loggedIn;
            lock (clients)
                loggedIn = clients.Remove(c);
            if (loggedIn)
            {
                Log("logout: " + c.login);
                BroadcastStatus();
            }
        }

        private static void Log(string text)
        {
            Console.WriteLine("gateway: " + text);
        }

        private int Broadcast(object msg, Client except)
        {
            Client[] list;
            lock (clients)
                list = clients.Where(c => c != except).ToArray();
            foreach (Client c in list)
                SendTo(c, msg);
            return list.Length;
        }

        private void SendTo(Client c, object msg)
        {
            Reply(c, null, msg);
        }

        private void Reply(Client c, SocketMessage request, object body)
        {
            try
            {
                c.conn.Send(body, request == null ? 0 : request.id);
            }
            catch (Exception e)
            {
                Log("send to " + c.login + " failed: " + e.Message);
            }
        }

        private Client FindClient(User u)
        {
            lock (clients)
                return clients.FirstOrDefault(c => u != null && u.isClient && c.user.id == u.id);
        }

        private void Login(Client c, SocketMessage m)
        {
            LoginRequest req = (LoginRequest)m.body;
            lock (clients)
            {
                c.login = req.user;
                c.user = new User { id = nextClientId++, name = req.user, isClient = true };
                knownClients.Add(c.user);
                clients.Add(c);
            }
            Log("login: " + c.login + " as id " + c.user.id);
            Reply(c, m, new LoginReply { response = LOGIN_REPLY.SUCCESS, user = c.user, account = new UserAccount(), serverMajorVersion = 7 });
            SendTo(c, new RadioStateChangeMsg { connected = true });
            SendTo(c, new ChannelZoneNameUpdateMsg { zones = zones });
            BroadcastStatus();
        }

        private void BroadcastStatus()
        {
            List<UserAvailabilityStructV2> list = new List<UserAvailabilityStructV2>();
            lock (clients)
            {
                foreach (User u in knownClients)
                    list.Add(new UserAvailabilityStructV2 { user = u, available = FindClient(u) != null });
            }
            // Truck 2 is switched off
            foreach (User r in radios)
                list.Add(new UserAvailabilityStructV2 { user = r, available = r.id != 102 });
            Broadcast(new UserStatusChangeMsg { status = list.Cast<UserAvailabilityStruct>().ToArray(), isDataCurrent = true }, null);
            Broadcast(new UserStatusChangeMsgV2 { status = list.ToArray(), isDataCurrent = true }, null);
        }

        private void Success(Client c, SocketMessage m)
        {
            Reply(c, m, new ServerReplyMsg { reply = SERVER_REPLY.SUCCESS });
        }

        private void SetState(Client c, SocketMessage m)
        {
            Success(c, m);
            Broadcast(m.body, null);
        }

        private void CallAlert(Client c, SocketMessage m)
        {
            User to = ((CallAlertMsg)m.body).user;
            Reply(c, m, new CallAlertReplyMsg { success = true });
            Client d = FindClient(to);
            if (d != null)
                SendTo(d, new CallAlertMsg(c.user));
            RecordHistory(new GWCallAlertHistoryEvent { user = c.user, dateTime = DateTime.Now }, new GWCallAlertHistoryEventV2 { user = c.user, dateTime = DateTime.Now, toUser = to });
        }

        private void Text(Client c, SocketMessage m)
        {
            SendTextMsg t = (SendTextMsg)m.body;
            DateTime now = DateTime.Now;
            ushort tmsid = nextTmsId++;
            SendTo(c, new OnSendTextMsg { fromUser = c.user, toUser = t.user, tmsid = tmsid, text = t.text, dateTime = now });
            Client d = FindClient(t.user);
            if (d != null)
                SendTo(d, new ReceiveTextMsg { user = c.user, text = t.text, dateTime = now });
            SendTo(c, new AckTextMsg { tmsid = tmsid, success = true });
            RecordHistory(new GWTextHistoryEvent { user = c.user, dateTime = now, text = t.text }, new GWTextHistoryEventV2 { user = c.user, dateTime = now, text = t.text, toUser = t.user });
        }

        private void Upgrade(Client c, SocketMessage m)
        {
            ServerUpgradeMsg u = (ServerUpgradeMsg)m.body;
            if (u.beginTransfer)
            {
                upgradeSize = u.fileSize;
                upgradeReceived = upgradeBlocks = 0;
                Reply(c, m, true);
                return;
            }
            upgradeReceived += (uint)u.data.Length;
            upgradeBlocks++;
            Log("upgrade block " + upgradeBlocks + ": " + upgradeReceived + " of " + upgradeSize + " bytes");
        }

        private User FindUser(string id)
        {
            uint n = uint.Parse(id);
            lock (clients)
                return radios.Concat(knownClients).FirstOrDefault(u => u.id == n) ?? Radio(n, "");
        }

        /// <summary>
        /// Runs one typed command (see Program.Usage) and says what it did.
        /// </summary>
        public string Execute(string commandLine)
        {
            string[] w = commandLine.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
                return "";
            string rest = string.Join(" ", w.Skip(1));
            object msg;
            try
            {
                switch (w[0])
                {
                    case "display":
                        msg = new RadioDisplayMsg { region = w[1] == "top" ? DISPLAY_REGION.TOP : DISPLAY_REGION.BOTTOM, PlainText = string.Join(" ", w.Skip(2)), timestamp = DateTime.Now };
                        break;
                    case "display2":
                        msg = new RadioDisplay2Msg { lines = rest.Split('|').Select(s => new RadioDisplayLineMsg(s, new RadioDisplayStyleMsg(TextSize.MEDIUM, TextAlign.LEFT, 0))).ToArray() };
                        break;
                    case "indicator":
                        msg = new IndicatorUpdateMsg { ind_id = (INDICATOR_ID)int.Parse(w[1]), state = (INDICATOR_STATE)int.Parse(w[2]) };
                        break;
                    case "indicators":
                        msg = new IndicatorsUpdateMsg { ind_id = w.Skip(1).Where((s, i) => i % 2 == 0).Select(s => (INDICATOR_ID)int.Parse(s)).ToArray(), state = w.Skip(1).Where((s, i) => i % 2 == 1).Select(s => (INDICATOR_STATE)int.Parse(s)).ToArray() };
                        break;
                    case "emergency":
                        User u = FindUser(w[1]);
                        msg = new EmergencyReceiveMsg { user = u };
                        RecordHistory(new GWEmergencyHistoryEvent { user = u, dateTime = DateTime.Now }, new GWEmergencyHistoryEventV2 { user = u, dateTime = DateTime.Now });
                        break;
                    case "status":
                        msg = new UserStatusChangeMsg { status = new UserAvailabilityStruct[] { new UserAvailabilityStruct { user = FindUser(w[1]), available = w[2] == "on" } }, isDataCurrent = true };
                        break;
                    case "status2":
                        msg = new UserStatusChangeMsgV2 { status = new UserAvailabilityStructV2[] { new UserAvailabilityStructV2 { user = FindUser(w[1]), available = w[2] == "on" } }, isDataCurrent = true };
                        break;
                    case "pcusers":
                        msg = new PCUserExAvailableMsg { users = knownClients.Select(x => new PCUserEx()).ToArray() };
                        break;
                    case "notify":
                        msg = new ClientNotifyMsg { msg = new NotifyMessage { text = rest } };
                        break;
                    case "telemetry":
                        msg = new TelemetryMsg();
                        break;
                    case "location":
                        msg = new LocationMsg();
                        break;
                    case "ars":
                        msg = new ARSDataMsg();
                        break;
                    case "gps":
                        msg = new GPSDataMsg();
                        break;
                    case "callstats":
                        msg = new CallStatsMsg();
                        break;
                    case "patch":
                        msg = new PatchUpdateMsg { PatchId = BitConverter.GetBytes(ulong.Parse(w[1])), Ips = w.Skip(2).Select(s => BitConverter.ToInt32(IPAddress.Parse(s).GetAddressBytes(), 0)).ToArray() };
                        break;
                    case "name":
                        msg = new GatewayNameMsg { name = rest };
                        break;
                    case "radioid":
                        msg = new GatewayRadioIdMsg { radioId = int.Parse(w[1]) };
                        break;
                    case "firmware":
                        msg = new RadioFirmwareVersMsg { version = new FirmwareVersion { major = int.Parse(w[1]), minor = int.Parse(w[2]), build = int.Parse(w[3]) } };
                        break;
                    case "time":
                        msg = new UpdateGatewayTimeMsg { dateTime = DateTime.UtcNow };
                        break;
                    case "exitalert":
                        msg = new ExitCallAlertMsg();
                        break;
                    case "expire":
                        msg = new ExitClientApplicationMsg();
                        break;
                    default:
                        string result = "unknown command: " + w[0];
                        ExecuteAudioHistory(w, ref result);
                        return result;
                }
            }
            catch (Exception e)
            {
                return "bad command (" + e.Message + "); type help";
            }
            return "sent " + msg.GetType().Name + " to " + Broadcast(msg, null) + " client(s)";
        }

        private class Recording
        {
            public Client from;
            public User toUser;
            public PCMAudioFormat format;
            public List<byte[]> data = new List<byte[]>();
            public bool ended;
        }

        private bool busy;
        // The V2 form of each event; the V1 form is only pushed live
        private List<GWHistoryEvent> history = new List<GWHistoryEvent>();
        private Dictionary<AudioID, Recording> recordings = new Dictionary<AudioID, Recording>();

        private void RegisterAudioHistoryHandlers()
        {
            handlers[typeof(RequestToSendAudioMsg)] = (c, m) =>
            {
                RequestToSendAudioMsg r = (RequestToSendAudioMsg)m.body;
                if (!busy)
                    lock (recordings)
                        recordings[r.aid] = new Recording { from = c, toUser = r.toUser };
                SendTo(c, new RequestToSendAudioReplyMsg(!busy, 0, r.audioDir, r.toUser, r.aid));
            };
            handlers[typeof(AudioStreamBeginMsg)] = (c, m) =>
            {
                AudioStreamBeginMsg b = (AudioStreamBeginMsg)m.body;
                Recording r;
                lock (recordings)
                    if (recordings.TryGetValue(b.aid, out r))
                        r.format = b.audioFormat;
                Broadcast(b, c);
            };
            handlers[typeof(AudioStreamDataMsg)] = (c, m) =>
            {
                AudioStreamDataMsg d = (AudioStreamDataMsg)m.body;
                Recording r;
                lock (recordings)
                    if (recordings.TryGetValue(d.aid, out r))
                        r.data.Add(d.data);
                Broadcast(d, c);
            };
            handlers[typeof(AudioStreamEndMsg)] = AudioEnd;
            handlers[typeof(GetPreviousHistoryEventsMsg)] = (c, m) =>
            {
                GetPreviousHistoryEventsMsg q = (GetPreviousHistoryEventsMsg)m.body;
                GWHistoryEvent[] list;
                lock (history)
                    list = q.searchForward
                        ? history.Where(e => e.dateTime >= q.start).Take((int)q.count).ToArray()
                        : history.Where(e => e.dateTime < q.start).Reverse().Take((int)q.count).Reverse().ToArray();
                SendTo(c, new GetPreviousHistoryEventsMsg(q.start, q.count, q.searchForward, DataUtil.Compress(DataUtil.Serialize(list))));
            };
            handlers[typeof(HistoryAudioFileStartMsg)] = PlayBack;
        }

        private void AudioEnd(Client c, SocketMessage m)
        {
            AudioID aid = ((AudioStreamEndMsg)m.body).aid;
            Broadcast(m.body, c);
            Recording r;
            lock (recordings)
            {
                if (!recordings.TryGetValue(aid, out r) || r.ended)
                    return;
                r.ended = true;
            }
            DateTime now = DateTime.Now;
            RecordHistory(new GWAudioHistoryEvent { user = c.user, dateTime = now, aid = aid }, new GWAudioHistoryEventV2 { user = c.user, dateTime = now, aid = aid, toUser = r.toUser });
        }

        /// <summary>
        /// Sends a recorded stream from pos (0..1 of its packets) to the client that asked.
        /// </summary>
        private void PlayBack(Client c, SocketMessage m)
        {
            HistoryAudioFileStartMsg s = (HistoryAudioFileStartMsg)m.body;
            Recording r;
            byte[][] data;
            lock (recordings)
            {
                if (!recordings.TryGetValue(s.aid, out r))
                    return;
                data = r.data.ToArray();
            }
            SendTo(c, new HistoryAudioFileStateChangeMsg { state = FILESTREAMERSTATE.PLAYING, pos = s.pos, audioId = s.aid, audioFormat = r.format });
            for (int i = (int)(s.pos * data.Length); i < data.Length; i++)
                SendTo(c, new HistoryAudioFileDataMsg { aid = s.aid, data = data[i], packetNumber = (ushort)i, pos = (i + 1f) / data.Length });
            SendTo(c, new HistoryAudioFileStateChangeMsg { state = FILESTREAMERSTATE.STOPPED, pos = 1, audioId = s.aid });
        }

        private void RecordHistory(GWHistoryEvent v1, GWHistoryEvent v2)
        {
            lock (history)
                history.Add(v2);
            Broadcast(v1, null);
            Broadcast(v2, null);
        }

        private void ExecuteAudioHistory(string[] w, ref string result)
        {
            switch (w[0])
            {
                case "busy":
                    busy = w[1] == "on";
                    result = "radio busy: " + busy;
                    break;
                case "endtx":
                    KeyValuePair<AudioID, Recording>[] open;
                    lock (recordings)
                        open = recordings.Where(r => !r.Value.ended).ToArray();
                    foreach (KeyValuePair<AudioID, Recording> r in open)
                        SendTo(r.Value.from, new AudioStreamEndMsg(r.Key));
                    result = "ended " + open.Length + " transmission(s)";
                    break;
                case "history":
                    lock (history)
                        result = string.Join(Environment.NewLine, history.Select((e, i) => (i + 1) + ": " + e.dateTime + " " + e.GetType().Name + " from " + e.user));
                    break;
                case "remove":
                    GWHistoryEvent ev;
                    lock (history)
                    {
                        ev = history[int.Parse(w[1]) - 1];
                        history.Remove(ev);
                    }
                    result = "sent RemoveHistoryEventMsg to " + Broadcast(new RemoveHistoryEventMsg { historyEvent = ev }, null) + " client(s)";
                    break;
            }
        }
    }
}
