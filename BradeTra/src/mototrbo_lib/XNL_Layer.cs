/*
 * Opens a TCP connection to a radio and, in the constructor, runs the whole XNL login on the
 * calling thread: it reads the master's broadcast, requests an auth key, sends a connection
 * request, and answers device-init messages until init completes. Only then does a background
 * thread take over reading. That thread acknowledges every data message and hands back the one
 * whose XCMP opcode matches waitOpcode. SendXCMPPacket sets waitOpcode and replyEvent, sends, and
 * blocks until the receive thread fills reply or REPLY_TIMEOUT (milliseconds) passes.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using FileLogLib;
using mototrbo_lib.XCMP;

namespace mototrbo_lib
{
    /// <summary>
    /// XNL connection to a radio (TCP port 8002). The constructor runs the XNL handshake and the
    /// XCMP device init; SendXCMPPacket then sends XCMP requests and waits for their replies.
    /// </summary>
    public class XNL_Layer
    {
        private const int XNL_PORT = 8002;
        private const int REPLY_TIMEOUT = 3000;

        private NetworkStream stream;
        private UInt16 masterAddr;
        private UInt16 myAddr;
        private byte transBase;
        /// <summary>
        /// Outgoing transaction id is (transBase &lt;&lt; 8) | txCount and flags are txCount &amp;
        /// 7; for example, base 0x12 and count 5 give id 0x1205 and flags 5. The byte count wraps
        /// from 255 to 0.
        /// </summary>
        private byte txCount;
        /// <summary>
        /// Shared with ReceiveLoop: the reply opcode is the request opcode with bit 15 set, so
        /// 0x040E waits for 0x840E.
        /// </summary>
        private UInt16 waitOpcode;
        private XNLPacket_XCMP reply;
        private AutoResetEvent replyEvent = new AutoResetEvent(false);
        /// <summary>
        /// Lets only one request wait at a time, because reply and waitOpcode hold a single pending
        /// answer.
        /// </summary>
        private object sendLock = new object();

        public XNL_Layer(string radioip)
        {
            TcpClient client = new TcpClient(radioip, XNL_PORT);
            client.NoDelay = true;
            client.ReceiveTimeout = 5000;   // for the handshake only
            stream = client.GetStream();

            // Must come first, since every later Send addresses masterAddr.
            XNLPacket p = Read();           // master status broadcast
            masterAddr = p.XNL_Src;

            XNLPacket_DeviceAuthKeyRequest akr = new XNLPacket_DeviceAuthKeyRequest();
            akr.XNL_Dst = masterAddr;
            Send(akr);

            p = Read();                     // auth key reply: temporary address, challenge
            // A temporary address, replaced by the one in the connection reply.
            myAddr = XNLPacket.Get16(p.XNL_Payload, 0);
            byte[] conn = new byte[12];
            conn[2] = 0x0A;                 // IP peripheral
            conn[3] = 0x01;                 // auth index
            // A real radio wants this challenge encrypted with the maker's secret key, which this project does not have.
            Array.Copy(p.XNL_Payload, 2, conn, 4, 8);
            Send(XNL_OPCODE.XNL_DEVICE_CONN_REQUEST, XNL_PROTOCOL_ID.XNL_PROTO_XNL_CTRL, 0, 0, conn);

            p = Read();                     // connection reply: result, trans-id base, address
            // Any result byte other than 0x01 ends the constructor with an exception.
            if (p.XNL_Payload[0] != 0x01)
                throw new IOException("XNL connection refused by " + radioip);
            transBase = p.XNL_Payload[1];
            myAddr = XNLPacket.Get16(p.XNL_Payload, 2);

            // device init: answer the radio's init status, wait for init complete
            while (true)
            {
                // Non-data messages are skipped. An XCMP 0xB400 message with byte 20 zero is
                // answered with this device's own init status; a nonzero byte 20 ends the loop.
                p = Read();
                if (p.XNL_Opcode != XNL_OPCODE.XNL_DATA_MSG)
                    continue;
                Ack(p);
                if (XNLPacket.Get16(p.bytes, 14) == 0xB400)
                {
                    if (p.bytes[20] != 0)
                        break;
                    SendData(new byte[] { 0xB4, 0x00, 0, 0, 0, 0, 0, 0x0A, 0, 0, 0 });
                }
            }

            // Zero means no timeout, so the receive thread can wait indefinitely for the next
            // packet.
            client.ReceiveTimeout = 0;
            FileLog.Debug("XNL connected to " + radioip + " as " + myAddr);
            // Started only after the handshake, so there is never more than one reader on the
            // stream.
            Thread t = new Thread(ReceiveLoop);
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Sends an XCMP request; returns its reply, or null when none came within the timeout
        /// (or the request is a broadcast, which gets none).
        /// </summary>
        public XNLPacket_XCMP SendXCMPPacket(XCMP_Request req)
        {
            lock (sendLock)
            {
                waitOpcode = (UInt16)(req.Opcode | 0x8000);
                reply = null;
                // Cleared before sending so that an earlier signal cannot satisfy this wait.
                replyEvent.Reset();
                SendData(req.GetBytes());
                // Opcodes 0xBxxx are broadcasts, which get no reply.
                if ((req.Opcode & 0xF000) == 0xB000)
                    return null;
                replyEvent.WaitOne(REPLY_TIMEOUT);
                return reply;
            }
        }

        private void ReceiveLoop()
        {
            try
            {
                while (true)
                {
                    XNLPacket p = Read();
                    if (p.XNL_Opcode == XNL_OPCODE.XNL_DATA_MSG)
                    {
                        Ack(p);
                        // Messages that do not match are acknowledged and then dropped.
                        if (XNLPacket.Get16(p.bytes, 14) == waitOpcode)
                        {
                            reply = new XNLPacket_XCMP(p.bytes);
                            replyEvent.Set();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Once the loop ends, replies are no longer delivered.
                FileLog.Error("XNL receive: " + e.Message);
            }
        }

        private XNLPacket Read()
        {
            byte[] b = new byte[2];
            ReadFully(b, 0, 2);
            // The first two bytes give how many bytes follow; a value of 12 makes a 14-byte buffer
            // that keeps the prefix.
            Array.Resize(ref b, 2 + XNLPacket.Get16(b, 0));
            ReadFully(b, 2, b.Length - 2);
            return new XNLPacket(b);
        }

        private void ReadFully(byte[] b, int off, int n)
        {
            while (n > 0)
            {
                int r = stream.Read(b, off, n);
                // A zero-byte read means the peer closed the stream.
                if (r <= 0)
                    throw new IOException("XNL connection closed");
                off += r;
                n -= r;
            }
        }

        private void SendData(byte[] xcmp)
        {
            Send(XNL_OPCODE.XNL_DATA_MSG, XNL_PROTOCOL_ID.XNL_PROTO_XCMP, (byte)(txCount & 7), (UInt16)((transBase << 8) | txCount), xcmp);
            txCount++;
        }

        private void Ack(XNLPacket p)
        {
            // Echoes the received protocol, flags and transaction id with an empty payload.
            Send(XNL_OPCODE.XNL_DATA_MSG_ACK, p.XNL_Protocol_id, p.XNL_Flags, p.XNL_TransactionId, new byte[0]);
        }

        private void Send(XNL_OPCODE op, XNL_PROTOCOL_ID proto, byte flags, UInt16 trans, byte[] payload)
        {
            XNLPacket p = new XNLPacket();
            p.XNL_Opcode = op;
            p.XNL_Protocol_id = proto;
            p.XNL_Flags = flags;
            p.XNL_Dst = masterAddr;
            p.XNL_TransactionId = trans;
            p.XNL_Payload = payload;
            p.XNL_PayloadLength = payload.Length;
            Send(p);
        }

        private void Send(XNLPacket p)
        {
            // Stamped here, so packets sent before the auth key reply carry 0.
            p.XNL_Src = myAddr;
            byte[] b = p.GetBytes();
            // Acks from the receive thread and requests from callers would otherwise interleave
            // their bytes.
            lock (stream)
                stream.Write(b, 0, b.Length);
        }
    }
}
