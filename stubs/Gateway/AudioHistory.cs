// Part of the gateway stand-in (stands in for the radio gateway server): it grants transmit
// requests, relays audio streams between clients, keeps the history (texts, call alerts,
// emergencies, audio), answers history queries and plays recorded audio back.
using System;
using System.Collections.Generic;
using System.Linq;
using AsyncSocket;
using TurboVUi;

namespace Gateway
{
    public partial class GatewayStandIn
    {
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

        partial void RegisterAudioHistoryHandlers()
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

        partial void RecordHistory(GWHistoryEvent v1, GWHistoryEvent v2)
        {
            lock (history)
                history.Add(v2);
            Broadcast(v1, null);
            Broadcast(v2, null);
        }

        partial void ExecuteAudioHistory(string[] w, ref string result)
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
