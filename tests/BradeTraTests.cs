/*
 * Tests for three parts of the library. The first checks the ARS listener on a free UDP port,
 * which acknowledges registration and deregistration datagrams and raises availability events. The
 * second checks the network config, whose route changes run a route program from the stubs folder
 * and whose address conversions are plain arithmetic. The third checks the packet map that
 * AssemblyProtocolBuilder builds from [ProtocolPacket] attributes in one namespace. The packet
 * classes below have no bodies, so only their attributes and interfaces matter.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using BradeTra;
using BradeTra.Payload;
using MototrboProtocols;
using Xunit;

namespace Tests.BradeTraPackets
{
    /// <summary>
    /// Tagged with id 7 and placed in the namespace that BuilderMapsTaggedPacketTypes scans, so the
    /// map should hold it under that id.
    /// </summary>
    [ProtocolPacket(7)]
    public class PingPacket : IParser, ISerializer
    {
    }

    [ProtocolPacket(9)]
    public class TextPacket : IParser, ISerializer
    {
    }

    /// <summary>
    /// Has no [ProtocolPacket] attribute, so the builder leaves it out and GetId throws
    /// KeyNotFoundException for it.
    /// </summary>
    public class Untagged
    {
    }
}

namespace Tests
{
    public class BradeTraTests
    {
        [Fact]
        public void ArsAcksRegistrationsAndRaisesAvailability()
        {
            int port;
            // Binding port 0 lets the system pick a free port. The probe is disposed at once so
            // that ARS can bind the same port.
            using (UdpClient probe = new UdpClient(0))
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            BlockingCollection<string> events = new BlockingCollection<string>();
            MototrboARS ars = new MototrboARS();
            ars.OnRadioAvailable += id => events.Add("available " + id);
            ars.OnRadioUnavailable += id => events.Add("unavailable " + id);
            ars.Connect("127.0.0.1", port);
            using (UdpClient radio = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                radio.Client.ReceiveTimeout = 3000;
                // Sends one datagram to ARS and blocks for one reply. When nothing comes back
                // within ReceiveTimeout, Receive throws SocketException.
                Func<byte[], byte[]> send = d =>
                {
                    radio.Send(d, d.Length, new IPEndPoint(IPAddress.Loopback, port));
                    IPEndPoint from = null;
                    return radio.Receive(ref from);
                };
                string e;
                // registration of device "11" from 127.0.0.1 (radio id 1): acked with refresh time 1
                Assert.Equal(new byte[] { 0, 2, 0xBF, 1 }, send(new byte[] { 0, 7, 0xF0, 0x20, 2, 0x31, 0x31, 0, 0 }));
                Assert.True(events.TryTake(out e, 3000));
                Assert.Equal("available 1", e);
                // deregistration
                Assert.Equal(new byte[] { 0, 2, 0xBF, 1 }, send(new byte[] { 0, 1, 0x31 }));
                Assert.True(events.TryTake(out e, 3000));
                Assert.Equal("unavailable 1", e);
                // length field does not match: dropped, no ack, no event
                radio.Client.ReceiveTimeout = 500;
                // Here 0,5 announces five bytes but only one follows. With the timeout cut to 500
                // ms, the missing reply shows up as a SocketException, and the empty collection
                // shows that no event was raised.
                Assert.Throws<SocketException>(() => send(new byte[] { 0, 5, 0x30 }));
                Assert.Empty(events);
            }
            ars.Dispose();
        }

        [Fact]
        public void NetworkConfigConvertsAddressesAndAddsRoutes()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binary folder until it finds stubs/route. Putting that folder
            // first in PATH makes the route program found there run, and it writes its commands to
            // the file named in ROUTE_LOG.
            while (!File.Exists(Path.Combine(root, "stubs", "route")))
                root = Path.GetDirectoryName(root.TrimEnd('/', '\\'));
            string log = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("ROUTE_LOG", log);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(root, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

            Assert.True(MototrboNetworkConfig.SetRadioNetworkParams(IPAddress.Parse("192.168.10.1"), 12, 225));
            // each old route is deleted before its new one is added, all done when the call returns
            string[] expected = { "DELETE 12.0.0.0", "ADD 12.0.0.0 MASK 255.0.0.0 192.168.10.1", "DELETE 225.0.0.0", "ADD 225.0.0.0 MASK 255.0.0.0 192.168.10.1" };
            // Comparing whole lines checks both the exact command text and the delete-then-add
            // order for each network.
            Assert.Equal(expected, File.ReadAllLines(log));

            Assert.Equal("12.0.34.46", MototrboNetworkConfig.GetPrivateAddress(8750));
            Assert.Equal(8750u, MototrboNetworkConfig.GetRadioIdFromAddress(IPAddress.Parse("12.0.34.46")));
            Assert.Equal("225.0.0.1", MototrboNetworkConfig.GetGroupAddress(1));
            // The local interface is the radio address plus one in the last octet (46 to 47), and
            // the next call reverses this.
            Assert.Equal(IPAddress.Parse("12.0.34.47"), MototrboNetworkConfig.GetLocalInterfaceFromRadioIp(IPAddress.Parse("12.0.34.46")));
            Assert.Equal(IPAddress.Parse("12.0.34.46"), MototrboNetworkConfig.GetRadioIpFromLocalInterface(IPAddress.Parse("12.0.34.47")));
            Assert.Equal(5220, MototrboNetworkConfig.RetryRate(40, 10).TotalMilliseconds);
        }

        [Fact]
        public void BuilderMapsTaggedPacketTypes()
        {
            // Scans only the test assembly and only this namespace, so the three classes above are
            // the whole input.
            PacketIOMap map = AssemblyProtocolBuilder.GetPacketIOMapForNamespace(typeof(BradeTraTests).Assembly, "Tests.BradeTraPackets");
            Assert.Equal(7, map.GetId(typeof(Tests.BradeTraPackets.PingPacket)));
            Assert.IsType<Tests.BradeTraPackets.TextPacket>(map.GetParser(9));
            // The same instance is returned as parser and as serializer for id 9, since TextPacket
            // implements both interfaces.
            Assert.Same(map.GetParser(9), map.GetSerializer(9));
            Assert.Throws<KeyNotFoundException>(() => map.GetId(typeof(Tests.BradeTraPackets.Untagged)));

            SpriteSendPacket p = new SpriteSendPacket(new IPEndPoint(IPAddress.Loopback, 4005), "ping");
            // A packet built without a transaction id prints that field empty.
            Assert.Equal("[endpoint=127.0.0.1:4005, transactionID=, payload=ping]", p.ToString());
        }
    }
}
