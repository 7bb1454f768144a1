/*
 * Drives a Mototrbo_Radio over loopback: it prints the radio's id and signaling mode, steps zone
 * and channel, and sends display text. It then starts an ARS listener on port 4005 and sends one
 * registration datagram to it from a loopback UDP socket, waiting for the OnRadioAvailable event.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using mototrbo_lib;
using mototrbo_lib.XCMP;
using MototrboProtocols;

namespace BradeTraExample
{
    class Program
    {
        // Start the radio stand-in (stubs/Radio) first: it listens on 127.0.0.1:8002.
        static void Main(string[] args)
        {
            Mototrbo_Radio radio = new Mototrbo_Radio("127.0.0.1");
            Console.WriteLine("Radio id: " + radio.GetMototrboId());
            Console.WriteLine("Signaling mode: " + radio.GetMototrboSignalingMode());
            // each change prints the zone/channel the radio reports back
            radio.XCMP_ChannelZoneReq(CHZNSEL_FUNCTION.ZONE_UP, 1, 0);
            radio.XCMP_ChannelZoneReq(CHZNSEL_FUNCTION.CHANNEL_UP, 0, 2);
            Console.WriteLine("Display text answered: " + radio.XCMP_DisplayReq(DISPLAY_FUNCTION.UPDATE, 1, "Hello", 0));

            // ARS: a registration sent to ourselves from 127.0.0.1 (radio id 1)
            ManualResetEvent available = new ManualResetEvent(false);
            MototrboARS ars = new MototrboARS();
            ars.OnRadioAvailable += id => { Console.WriteLine("Radio available: " + id); available.Set(); };
            ars.Connect("127.0.0.1", 4005);
            // Binding to port 0 lets the system pick a free source port.
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                byte[] reg = { 0x00, 0x07, 0xF0, 0x20, 0x02, 0x31, 0x31, 0x00, 0x00 };
                udp.Send(reg, reg.Length, new IPEndPoint(IPAddress.Loopback, 4005));
                // Waits at most 3000 ms, so the program still ends if no availability event
                // arrives.
                available.WaitOne(3000);
            }
            ars.Dispose();
        }
    }
}
