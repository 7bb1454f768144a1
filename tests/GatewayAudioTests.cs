/*
 * Tests for audio and history through a GatewayStandIn. xUnit makes a new instance for each test,
 * so each test gets its own gateway on a fresh free port, which Dispose stops. Login waits for
 * OnRadioConnect before returning. Every transmit goes to the group user, and playback is caught
 * through SoundOutput, which writes WAV files. The compression setting is static, so the
 * constructor resets it to None before each test.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gateway;
using TurboVUi;
using TurboVUiAudioLib;
using Xunit;

namespace Tests
{
    // Audio and history through the gateway stand-in, run on a free loopback port.
    [Collection("Gateway")]
    public class GatewayAudioTests : IDisposable
    {
        /// <summary>
        /// Group 1 is the target of every transmit in this class.
        /// </summary>
        static readonly User Group = User.CreateDigitalGroupId(1, "Talk Group 1");
        private GatewayStandIn gateway;
        private int port;

        public GatewayAudioTests()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            gateway = new GatewayStandIn(port);
            gateway.Start();
            // Reset here because MuLawStreamIsDecodedAndPlayed sets Normal, and the setting is
            // static.
            TurboVUi_Gateway_Client.AudioFormatCompression = AudioFormatCompression.None;
        }

        public void Dispose()
        {
            gateway.Stop();
        }

        static void Wait(WaitHandle e)
        {
            Assert.True(e.WaitOne(5000));
        }

        static T Next<T>(BlockingCollection<T> c)
        {
            T v;
            // Every wait in this class gives up after five seconds and fails the test.
            Assert.True(c.TryTake(out v, 5000));
            return v;
        }

        TurboVUi_Gateway_Client Login(string name)
        {
            TurboVUi_Gateway_Client c = new TurboVUi_Gateway_Client(LICENSE_TYPE.CAPTIVE_HOST, TurboVUiEndPoint.Parse("127.0.0.1:" + port), name, "");
            ManualResetEvent radio = new ManualResetEvent(false);
            c.OnRadioConnect += () => radio.Set();
            c.Connect();
            Wait(radio);
            return c;
        }

        static byte[] Tone()
        {
            // 800 samples with amplitude 12000; sin(i / 5) repeats about every 31.4 samples. That
            // makes 1600 bytes of 16-bit PCM.
            short[] s = Enumerable.Range(0, 800).Select(i => (short)(12000 * Math.Sin(i / 5.0))).ToArray();
            byte[] pcm = new byte[s.Length * 2];
            Buffer.BlockCopy(s, 0, pcm, 0, pcm.Length);
            return pcm;
        }

        static short[] Samples(byte[] pcm)
        {
            short[] s = new short[pcm.Length / 2];
            Buffer.BlockCopy(pcm, 0, s, 0, pcm.Length);
            return s;
        }

        static void Transmit(TurboVUi_Gateway_Client a, ushort streamId, byte[] pcm)
        {
            ManualResetEvent ok = new ManualResetEvent(false);
            // Waits for the first status callback of any kind, then sends all the data and ends
            // the stream.
            Assert.True(a.TransmitRequest(AUDIO_DIRECTION.TRANSMIT, Group, streamId, st => ok.Set()));
            Wait(ok);
            a.TransmitData(pcm);
            a.EndTransmit();
        }

        /// <summary>
        /// OnPlayed is a static event, so the first file played by any client completes the wait.
        /// The handler is removed before returning.
        /// </summary>
        static string Played(Action action)
        {
            string path = null;
            ManualResetEvent done = new ManualResetEvent(false);
            Action<string> played = p => { path = p; done.Set(); };
            SoundOutput.OnPlayed += played;
            action();
            Wait(done);
            SoundOutput.OnPlayed -= played;
            return path;
        }

        [Fact]
        public void TransmitIsRelayedEndedByServerAndFailsWhenBusy()
        {
            TurboVUi_Gateway_Client a = Login("tx"), b = Login("rx");
            BlockingCollection<TRANSMIT_STATUS_CHANGE> status = new BlockingCollection<TRANSMIT_STATUS_CHANGE>();
            MemoryStream heard = new MemoryStream();
            User from = null;
            ManualResetEvent ended = new ManualResetEvent(false);
            b.OnRxAudioStreamBegin += (s, m) => from = m.fromUser;
            b.OnRxAudioStreamData += (s, m) => heard.Write(m.data, 0, m.data.Length);
            b.OnRxAudioStreamEnd += (s, m) => ended.Set();
            byte[] pcm = Tone();

            // The status callback adds every change to the collection, so the steps below can take
            // them in order.
            Assert.True(a.TransmitRequest(AUDIO_DIRECTION.TRANSMIT, Group, 1, status.Add));
            Assert.Equal(TRANSMIT_STATUS_CHANGE.SUCCESS, Next(status));
            a.TransmitData(pcm);
            a.EndTransmit();
            Wait(ended);
            // With no compression, the bytes received equal the bytes sent exactly.
            Assert.Equal(pcm, heard.ToArray());
            Assert.True(from.IsEqualTo(a.User));

            Assert.True(a.TransmitRequest(AUDIO_DIRECTION.TRANSMIT, Group, 2, status.Add));
            Assert.Equal(TRANSMIT_STATUS_CHANGE.SUCCESS, Next(status));
            // "endtx" ends the stream from the server side. The client reports SERVER_END and
            // returns to IDLE without calling EndTransmit.
            gateway.Execute("endtx");
            Assert.Equal(TRANSMIT_STATUS_CHANGE.SERVER_END, Next(status));
            Assert.Equal(SENDAUDIOSTATE.IDLE, a.sendAudioState);

            gateway.Execute("busy on");
            // The request still returns true when the radio is busy. The refusal arrives later as
            // a RADIO_BUSY status.
            Assert.True(a.TransmitRequest(AUDIO_DIRECTION.TRANSMIT, Group, 3, status.Add));
            Assert.Equal(TRANSMIT_STATUS_CHANGE.RADIO_BUSY, Next(status));
            Assert.Equal(SENDAUDIOSTATE.IDLE, a.sendAudioState);
        }

        [Fact]
        public void MuLawStreamIsDecodedAndPlayed()
        {
            TurboVUi_Gateway_Client.AudioFormatCompression = AudioFormatCompression.Normal;
            // A fresh random folder makes the WAV path unique to this test, and the StartsWith
            // check relies on that.
            SoundOutput.Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            TurboVUi_Gateway_Client a = Login("mu");
            Login("law");
            byte[] pcm = Tone();

            string path = Played(() => Transmit(a, 1, pcm));
            Assert.StartsWith(SoundOutput.Folder, path);
            // Skips the 44-byte header that SoundOutput.Play writes: RIFF 12 + fmt 24 + data
            // header 8.
            short[] sent = Samples(pcm), got = Samples(File.ReadAllBytes(path).Skip(44).ToArray());
            Assert.Equal(sent.Length, got.Length);
            for (int i = 0; i < got.Length; i++)
                Assert.InRange(got[i] - sent[i], -(Math.Abs(sent[i]) / 16 + 8), Math.Abs(sent[i]) / 16 + 8);
            Assert.NotEqual(sent, got);
        }

        [Fact]
        public void HistoryIsPushedFilteredQueriedRemovedAndPlayedBack()
        {
            TurboVUi_Gateway_Client a = Login("ann"), b = Login("bob");
            List<HistoryEvent> v1 = new List<HistoryEvent>(), v2 = new List<HistoryEvent>();
            BlockingCollection<HistoryEvent[]> pages = new BlockingCollection<HistoryEvent[]>();
            AutoResetEvent pushed = new AutoResetEvent(false);
            HistoryEvent removed = null;
            ManualResetEvent gone = new ManualResetEvent(false);
            b.OnHistoryEvent += (s, e) => v1.Add(e);
            b.OnHistoryEventV2 += (s, e) => { v2.Add(e); pushed.Set(); };
            b.OnGetPreviosHistoryEvents += (list, forward) => pages.Add(list);
            b.OnRemoveHistoryEvent += e => { removed = e; gone.Set(); };

            a.SendTextMessage(b.User, "one");
            Wait(pushed);
            // After this, b gets no pushed event for "two", so the next push it waits for is the
            // call alert. "two" is still stored in the history and comes back in the page below.
            b.AllowTexts = false;
            a.SendTextMessage(b.User, "two");
            Assert.True(a.CallAlert(b.User));
            Wait(pushed);
            Transmit(a, 7, Tone());
            Wait(pushed);
            // Each event arrives once on the old event and once on the V2 event, in the same
            // order. Only "one" appears as a text event.
            Assert.Equal(new[] { typeof(TextHistoryEvent), typeof(CallAlertHistoryEvent), typeof(AudioHistoryEvent) }, v1.Select(e => e.GetType()));
            Assert.Equal(new[] { typeof(TextHistoryEventV2), typeof(CallAlertHistoryEventV2), typeof(AudioHistoryEventV2) }, v2.Select(e => e.GetType()));

            // With false, the page holds the three newest events before the given time, oldest
            // first: "two", the call alert, then the audio. "one" is left out.
            b.GetPreviousHistoryEvents(DateTime.Now.AddMinutes(1), 3, false);
            HistoryEvent[] page = Next(pages);
            Assert.Equal(3, page.Length);
            Assert.Equal("two", ((GWTextHistoryEventV2)page[0].gwEvent).text);
            Assert.True(page[2].gwEvent.user.IsEqualTo(a.User));

            GWAudioHistoryEventV2 audio = (GWAudioHistoryEventV2)page[2].gwEvent;
            // Plays the stored stream from offset 0. Compression is None in this test, so the WAV
            // data must equal the tone byte for byte.
            string path = Played(() => b.PlayAudioHistoryEvent(audio.aid, 0));
            Assert.Equal(Tone(), File.ReadAllBytes(path).Skip(44));
            Assert.False(b.IsAudioHistoryEventPlaying());

            // "remove 1" removes the oldest event, the text "one", and b is told through
            // OnRemoveHistoryEvent.
            gateway.Execute("remove 1");
            Wait(gone);
            Assert.Equal("one", ((GWTextHistoryEventV2)removed.gwEvent).text);
        }
    }
}
