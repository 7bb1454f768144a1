/*
 * Frames messages on one TCP stream. Send wraps a body in a SocketMessage with a fresh id,
 * serializes it with BinaryFormatter behind a length prefix and writes it. Receive reads one
 * prefix and then that many bytes back into a SocketMessage. Send is serialized by a lock, while
 * Receive has no lock and is called from SocketClient's single receive loop; a null from Receive
 * is the only signal that the connection is over.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;

namespace AsyncSocket
{
    /// <summary>
    /// What goes over the wire: a 4-byte little-endian length, then this envelope serialized.
    /// </summary>
    [Serializable]
    public class SocketMessage
    {
        public int id;
        public int replyTo;
        public object body;
    }

    public class SocketConnection
    {
        private Socket socket;
        private NetworkStream stream;
        /// <summary>
        /// Ids start at 1 because replyTo 0 means not a reply.
        /// </summary>
        private int lastId = 0;
        private object sendLock = new object();

        public SocketConnection(Socket socket)
        {
            this.socket = socket;
            // The stream owns the socket, so closing the stream also closes the socket.
            stream = new NetworkStream(socket, true);
        }

        /// <summary>
        /// Sends body; returns the id given to it. replyTo 0 = not a reply.
        /// </summary>
        public int Send(object body, int replyTo)
        {
            lock (sendLock)
            {
                SocketMessage msg = new SocketMessage();
                msg.id = ++lastId;
                msg.replyTo = replyTo;
                msg.body = body;

                MemoryStream ms = new MemoryStream();
                // Four placeholder bytes are patched with the length once it is known; a 300-byte
                // envelope gives a 304-byte frame whose prefix reads 300.
                ms.Write(new byte[4], 0, 4);
                new BinaryFormatter().Serialize(ms, msg);
                byte[] data = ms.ToArray();
                BitConverter.GetBytes(data.Length - 4).CopyTo(data, 0);
                try
                {
                    stream.Write(data, 0, data.Length);
                }
                catch (Exception e)
                {
                    // A broken connection shows up in Receive
                    FileLogLib.FileLog.Debug("SocketConnection.Send: " + e.Message);
                }
                // The id is returned even after a failed write, so a SendObjectToServerWait caller
                // simply times out.
                return msg.id;
            }
        }

        /// <summary>
        /// Blocks until a message arrives; null when the connection is closed or broken.
        /// </summary>
        public SocketMessage Receive()
        {
            try
            {
                byte[] len = Read(4);
                // A negative or bad length throws in Read or in deserialization and ends in the
                // catch, as does a zero length, whose empty array cannot be deserialized.
                byte[] data = len == null ? null : Read(BitConverter.ToInt32(len, 0));
                if (data == null)
                    return null;
                return (SocketMessage)new BinaryFormatter().Deserialize(new MemoryStream(data));
            }
            catch (Exception e)
            {
                FileLogLib.FileLog.Debug("SocketConnection.Receive: " + e.Message);
                return null;
            }
        }

        private byte[] Read(int count)
        {
            byte[] buf = new byte[count];
            int got = 0;
            // NetworkStream.Read may return fewer bytes than asked, so it loops; 0 means the peer
            // closed.
            while (got < count)
            {
                int n = stream.Read(buf, got, count - got);
                if (n <= 0)
                    return null;
                got += n;
            }
            return buf;
        }

        public void Close()
        {
            try
            {
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            stream.Close();
        }
    }
}
