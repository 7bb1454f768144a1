using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gateway;
using TurboVUi;
using Xunit;

namespace Tests
{
    // Each test runs its own gateway stand-in on a free loopback port.
    [Collection("Gateway")]
    public class GatewayClientTests : IDisposable
    {
        private GatewayStandIn gateway;
        private int port = FreePort();

        public GatewayClientTests()
        {
            gateway = new GatewayStandIn(port);
            gateway.Start();
        }

        public void Dispose()
        {
            gateway.Stop();
        }

        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        /// <summary>
        /// The five-second timeout turns a missing event into a failed assertion instead of a hung
        /// test run.
        /// </summary>
        static void Wait(ManualResetEvent e)
        {
            Assert.True(e.WaitOne(5000));
        }

        TurboVUi_Gateway_Client NewClient(string name, int port)
        {
            return new TurboVUi_Gateway_Client(LICENSE_TYPE.CAPTIVE_HOST, TurboVUiEndPoint.Parse("127.0.0.1:" + port), name, "");
        }

        /// <summary>
        /// The handler is attached before Connect so a quickly raised OnConnect cannot be missed;
        /// the helper returns only once the client reports itself connected.
        /// </summary>
        TurboVUi_Gateway_Client Login(string name)
        {
            TurboVUi_Gateway_Client c = NewClient(name, port);
            ManualResetEvent done = new ManualResetEvent(false);
            c.OnConnect += (s, r) => done.Set();
            c.Connect();
            Wait(done);
            Assert.True(c.IsConnected());
            return c;
        }

        [Fact]
        public void LoginLogoutAndTrialExpiry()
        {
            TurboVUi_Gateway_Client c = NewClient("amy", port);
            LoginReply reply = null;
            // Starts as true so the first Assert.False proves the disconnect handler ran and
            // reported an ordinary logout.
            bool expired = true;
            ManualResetEvent connected = new ManualResetEvent(false), gone = new ManualResetEvent(false);
            c.OnConnect += (s, r) => { reply = r; connected.Set(); };
            c.OnDisconnect += (s, e) => { expired = e; gone.Set(); };

            c.Connect();
            Wait(connected);
            Assert.Equal(LOGIN_REPLY.SUCCESS, reply.response);
            Assert.True(c.IsConnected());
            Assert.True(c.User.isClient);
            Assert.Equal("amy", c.User.name);

            c.Disconnect();
            Wait(gone);
            Assert.False(expired);
            Assert.False(c.IsConnected());

            // Both events are still set from the first session; without Reset the waits below
            // would return at once.
            connected.Reset();
            gone.Reset();
            c.Connect();
            Wait(connected);
            gateway.Execute("expire");
            Wait(gone);
            Assert.True(expired);
            Assert.False(c.IsConnected());
        }

        [Fact]
        public void ConnectToClosedPortFails()
        {
            TurboVUi_Gateway_Client c = NewClient("ben", FreePort());
            LoginReply reply = null;
            ManualResetEvent done = new ManualResetEvent(false);
            c.OnConnect += (s, r) => { reply = r; done.Set(); };
            // Connecting to a port with no listener still raises OnConnect, carrying a reply other
            // than SUCCESS.
            c.Connect();
            Wait(done);
            Assert.NotEqual(LOGIN_REPLY.SUCCESS, reply.response);
            Assert.False(c.IsConnected());
        }

        [Fact]
        public void TextFromOneClientToAnother()
        {
            TurboVUi_Gateway_Client a = Login("cal"), b = Login("dee");
            User from = null;
            string text = null;
            // The ids start different, so the equality check passes only once both the sent and
            // ack handlers have stored the same message id.
            int sentId = -1, ackId = -2;
            bool acked = false;
            ManualResetEvent received = new ManualResetEvent(false), sent = new ManualResetEvent(false), ack = new ManualResetEvent(false);
            b.OnReceiveTextMessage += (s, u, t, d) => { from = u; text = t; received.Set(); };
            a.OnSentTextMessage += (s, f, to, id, t, d) => { sentId = id; sent.Set(); };
            a.OnAckTextMessage += (s, id, ok) => { ackId = id; acked = ok; ack.Set(); };

            a.SendTextMessage(b.User, "hello dee");
            Wait(received);
            Wait(sent);
            Wait(ack);
            Assert.Equal("hello dee", text);
            Assert.True(from.IsEqualTo(a.User));
            Assert.Equal(sentId, ackId);
            Assert.True(acked);
        }

        [Fact]
        public void RadioStateIsBroadcastAndZoneChannelSelected()
        {
            TurboVUi_Gateway_Client a = Login("eve"), b = Login("fay");
            bool scan = false;
            // Starting at INVALID means the ANALOG check also shows that the zone/channel handler
            // really ran.
            CHANNEL_TYPE type = CHANNEL_TYPE.INVALID;
            ManualResetEvent scanned = new ManualResetEvent(false), selected = new ManualResetEvent(false);
            b.OnScanStateChange += on => { scan = on; scanned.Set(); };
            a.OnChannelZoneStateChange += (chan, zone, t) => { type = t; selected.Set(); };

            Assert.True(a.SetScanState(true));
            Wait(scanned);
            Assert.True(scan);

            Assert.True(a.SelectZoneChannel(1, 3));
            Wait(selected);
            Assert.Equal("Zone 1", a.ZoneName);
            Assert.Equal("Analog 1", a.ChannelName);
            Assert.Equal(CHANNEL_TYPE.ANALOG, type);
            Assert.True(a.IsRadioConnected);
        }

        [Fact]
        public void CallAlertAndRemoteCheck()
        {
            TurboVUi_Gateway_Client a = Login("gus"), b = Login("hal");
            User alertFrom = null, checkedRadio = null;
            bool checkOk = false;
            ManualResetEvent alerted = new ManualResetEvent(false), checkedEvent = new ManualResetEvent(false);
            b.OnCallAlert += (s, u) => { alertFrom = u; alerted.Set(); };
            a.OnRemoteCheckRadioResponse += (u, ok) => { checkedRadio = u; checkOk = ok; checkedEvent.Set(); };

            Assert.True(a.CallAlert(b.User));
            Wait(alerted);
            Assert.True(alertFrom.IsEqualTo(a.User));

            // The radio is given by id alone; the response must name the same id, 101.
            Assert.True(a.RemoteCheckRadio(new User { id = 101, isMototrboRadio = true }));
            Wait(checkedEvent);
            Assert.Equal(101u, checkedRadio.id);
            Assert.True(checkOk);
        }

        [Fact]
        public void PingUpgradeAndPushedGatewayName()
        {
            TurboVUi_Gateway_Client a = Login("ivy");
            float progress = 0;
            Exception error = null;
            string name = null;
            ManualResetEvent pinged = new ManualResetEvent(false), upgraded = new ManualResetEvent(false), named = new ManualResetEvent(false);
            a.OnPingReply += t => pinged.Set();
            // The handler can fire several times as progress grows, so the wait is released only
            // on an error or once progress reaches 1.
            a.OnUpgradeServer += (s, p, e) => { progress = p; error = e; if (e != null || p >= 1) upgraded.Set(); };
            a.OnGatewayNameUpdate += n => { name = n; named.Set(); };

            a.Ping();
            Wait(pinged);

            Assert.True(a.UpgradeServer("admin", new byte[120000], ""));
            Wait(upgraded);
            Assert.Null(error);
            Assert.Equal(1f, progress);

            // The pushed name must reach both the event argument and the GatewayName property.
            gateway.Execute("name North Depot");
            Wait(named);
            Assert.Equal("North Depot", name);
            Assert.Equal("North Depot", a.GatewayName);
        }
    }
}
