// Stand-in for a two-way radio: the XNL master on TCP port 8002 of 127.0.0.1. It runs the XNL
// handshake (any connection request is accepted), the XCMP device init, acks data messages and
// answers each XCMP request (opcode | 0x8000, result 0) from its small state.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RadioStub
{
    public class RadioStandIn
    {
        const int MASTER = 0x0001;
        public uint RadioId = 1234;
        public byte SignalingMode = 1;
        public int Zone = 1, Channel = 1;
        public byte Power, Scan, Monitor;
        public bool Answer = true;      // false: no XCMP request gets a reply
        public int Requests;            // XCMP requests received
        TcpListener listener;
        int nextAddr = 0x0100;

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, 8002);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient c = listener.AcceptTcpClient();
                    new Thread(() => Serve(c)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        void Serve(TcpClient c)
        {
            NetworkStream s = c.GetStream();
            int addr = Interlocked.Increment(ref nextAddr), n = 0;
            try
            {
                Send(s, 0x02, 0, 0, 0, 0, new byte[] { 0, 0, 0, 2, 1, 1, 0 });     // master status
                while (true)
                {
                    byte[] f = new byte[2];
                    Fill(s, f, 0);
                    Array.Resize(ref f, 2 + Get16(f, 0));
                    Fill(s, f, 2);
                    int op = Get16(f, 2), src = Get16(f, 8);
                    if (op == 0x04)         // auth key request -> temporary address, challenge
                        Send(s, 0x05, 0, 0, src, 0, new byte[] { 0xFF, 0xFE, 1, 2, 3, 4, 5, 6, 7, 8 });
                    else if (op == 0x06)    // connection request -> reply, then device init status
                    {
                        Send(s, 0x07, 0, 0, src, 0, new byte[] { 1, 1, (byte)(addr >> 8), (byte)addr, 1, 1, 0, 0, 0, 0, 0, 0, 0, 0 });
                        Data(s, addr, ref n, new byte[] { 0xB4, 0x00, 1, 0, 0, 0, 0, 1, 0, 0, 0 });
                    }
                    else if (op == 0x0B)    // data message: ack, then handle the XCMP message
                    {
                        Send(s, 0x0C, f[4], f[5], src, Get16(f, 10), new byte[0]);
                        int xcmpOp = Get16(f, 14);
                        if (xcmpOp == 0xB400)
                            Data(s, addr, ref n, new byte[] { 0xB4, 0x00, 1, 0, 0, 0, 1 });
                        else
                        {
                            Interlocked.Increment(ref Requests);
                            Console.WriteLine("XCMP request 0x" + xcmpOp.ToString("X4"));
                            if (Answer && xcmpOp < 0x8000)
                            {
                                byte[] d = Reply(xcmpOp, f);
                                byte[] r = new byte[3 + d.Length];
                                r[0] = (byte)((xcmpOp >> 8) | 0x80);
                                r[1] = (byte)xcmpOp;
                                d.CopyTo(r, 3);
                                Data(s, addr, ref n, r);
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
            c.Close();
        }

        // the reply data after the result byte; f is the XNL frame, the request payload is at 16
        byte[] Reply(int op, byte[] f)
        {
            byte fn = f[16];
            if (op == 0x000E)           // radio status: 14 radio id, 13 signaling mode
                return fn == 14 ? new byte[] { fn, 0, (byte)(RadioId >> 16), (byte)(RadioId >> 8), (byte)RadioId } : new byte[] { fn, SignalingMode };
            if (op == 0x040D)           // channel/zone select
            {
                int z = Get16(f, 17), ch = Get16(f, 19);
                if (fn == 1) Zone += z;
                if (fn == 2) Zone -= z;
                if (fn == 3) Channel += ch;
                if (fn == 4) Channel -= ch;
                if (fn == 5 || fn == 7) Zone = z;
                if (fn == 5 || fn == 6) Channel = ch;
                Console.WriteLine("zone " + Zone + " channel " + Channel);
                return new byte[] { fn, (byte)(Zone >> 8), (byte)Zone, (byte)(Channel >> 8), (byte)Channel };
            }
            if (op == 0x0408)           // power: function, level
                return new byte[] { fn, Power = f[17] };
            if (op == 0x040F)
                return new byte[] { fn, Scan = fn };
            if (op == 0x040C)
                return new byte[] { fn, Monitor = fn };
            return new byte[] { fn };
        }

        static void Send(NetworkStream s, int op, byte proto, byte flags, int dst, int trans, byte[] payload)
        {
            byte[] b = new byte[14 + payload.Length];
            int[] h = { 12 + payload.Length, op, (proto << 8) | flags, dst, MASTER, trans, payload.Length };
            for (int i = 0; i < h.Length; i++)
            {
                b[2 * i] = (byte)(h[i] >> 8);
                b[2 * i + 1] = (byte)h[i];
            }
            payload.CopyTo(b, 14);
            lock (s)
                s.Write(b, 0, b.Length);
        }

        static void Data(NetworkStream s, int dst, ref int n, byte[] xcmp)
        {
            Send(s, 0x0B, 1, (byte)(n & 7), dst, 0x0100 | (n & 0xFF), xcmp);
            n++;
        }

        static void Fill(NetworkStream s, byte[] b, int off)
        {
            while (off < b.Length)
            {
                int r = s.Read(b, off, b.Length - off);
                if (r <= 0)
                    throw new Exception("closed");
                off += r;
            }
        }

        static int Get16(byte[] b, int i)
        {
            return (b[i] << 8) | b[i + 1];
        }
    }

    class Program
    {
        // Radio.exe [radioId] [signalingMode]
        static void Main(string[] args)
        {
            RadioStandIn radio = new RadioStandIn();
            if (args.Length > 0)
                radio.RadioId = uint.Parse(args[0]);
            if (args.Length > 1)
                radio.SignalingMode = byte.Parse(args[1]);
            radio.Start();
            Console.WriteLine("Radio stand-in " + radio.RadioId + " on 127.0.0.1:8002");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
