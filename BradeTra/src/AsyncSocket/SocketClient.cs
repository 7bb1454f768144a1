/*
 * Runs a TCP client that connects on a background thread and then reads SocketConnection messages
 * on that same thread until the connection ends. Each incoming message either completes a pending
 * SendObjectToServerWait, matched by its replyTo id, or goes to the handler registered for its
 * body's exact runtime type. The conn field is shared between callers and the receive thread: it
 * is set after each connect attempt and cleared when the loop ends. OnConnectAttempt and
 * OnDisconnect are raised on the receive thread, and sends do nothing until a ConnectAsync has
 * succeeded.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace AsyncSocket
{
    public delegate void OnSocketConnectDel(SocketClient sender);
    public delegate void OnSocketDisconnectDel(SocketClient sender);
    public delegate void OnReceiveMessageDel<T>(SocketConnection conn, T msg, ReceiveMessageData<T> args);

    public class ReceiveMessageData<T>
    {
        /// <summary>
        /// Id of the received message, so a handler can pass it to SocketConnection.Send as
        /// replyTo.
        /// </summary>
        public int id;
    }

    public class SocketClient
    {
        public event OnSocketConnectDel OnConnectAttempt;
        public event OnSocketDisconnectDel OnDisconnect;

        private SocketConnection conn = null;
        /// <summary>
        /// Keyed by the exact runtime type of a message body; registering the same T again replaces
        /// the earlier handler, and a subclass body does not match its base type's entry.
        /// </summary>
        private Dictionary<Type, Action<SocketConnection, SocketMessage>> handlers = new Dictionary<Type, Action<SocketConnection, SocketMessage>>();
        // Ids of the requests waited on -> their reply (null until it comes)
        private Dictionary<int, object> replies = new Dictionary<int, object>();

        public void RegisterObject<T>(OnReceiveMessageDel<T> handler)
        {
            RegisterObject<T>(null, handler, true);
        }

        public void RegisterObject<T>(Control invokeObject, OnReceiveMessageDel<T> handler)
        {
            RegisterObject<T>(invokeObject, handler, true);
        }

        /// <summary>
        /// Bodies of type T go to handler: on invokeObject's thread when invoke is true
        /// and its handle exists, otherwise on the receive thread.
        /// </summary>
        public void RegisterObject<T>(Control invokeObject, OnReceiveMessageDel<T> handler, bool invoke)
        {
            lock (handlers)
            {
                handlers[typeof(T)] = delegate(SocketConnection c, SocketMessage m)
                {
                    ReceiveMessageData<T> args = new ReceiveMessageData<T>();
                    args.id = m.id;
                    MethodInvoker call = delegate { handler(c, (T)m.body, args); };
                    // BeginInvoke: the UI thread may itself be waiting in SendObjectToServerWait
                    if (invoke && invokeObject != null && invokeObject.IsHandleCreated)
                        invokeObject.BeginInvoke(call);
                    else
                        call();
                };
            }
        }

        public bool IsConnected()
        {
            return conn != null;
        }

        public void ConnectAsync(IPEndPoint ep)
        {
            Thread t = new Thread(delegate()
            {
                SocketConnection c = null;
                try
                {
                    Socket s = new Socket(ep.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    s.Connect(ep);
                    c = new SocketConnection(s);
                }
                catch (Exception e)
                {
                    FileLogLib.FileLog.Debug("SocketClient.ConnectAsync: " + e.Message);
                }
                // Assigned even when c is null, so a failed attempt reads as not connected; set
                // before OnConnectAttempt so its handlers can check IsConnected.
                conn = c;
                if (OnConnectAttempt != null)
                    OnConnectAttempt(this);
                if (c != null)
                    ReceiveLoop(c);
            });
            t.IsBackground = true;
            t.Start();
        }

        private void ReceiveLoop(SocketConnection c)
        {
            SocketMessage m;
            while ((m = c.Receive()) != null)
            {
                lock (replies)
                {
                    // A reply whose waiter already timed out has no entry here and falls through
                    // to the type handlers.
                    if (m.replyTo != 0 && replies.ContainsKey(m.replyTo))
                    {
                        replies[m.replyTo] = m.body;
                        Monitor.PulseAll(replies);
                        continue;
                    }
                }

                Action<SocketConnection, SocketMessage> handler;
                lock (handlers)
                    handlers.TryGetValue(m.body.GetType(), out handler);
                // Handler exceptions are logged so one bad message does not end the receive loop.
                try
                {
                    if (handler != null)
                        handler(c, m);
                }
                catch (Exception e)
                {
                    FileLogLib.FileLog.Error("SocketClient handler for " + m.body.GetType().Name + ": " + e);
                }
            }

            c.Close();
            // Only the current connection clears conn and raises OnDisconnect, so an older loop
            // that ends after a newer ConnectAsync leaves the newer connection in place.
            if (conn == c)
            {
                conn = null;
                if (OnDisconnect != null)
                    OnDisconnect(this);
            }
        }

        /// <summary>
        /// Closes the connection; OnDisconnect follows from the receive thread.
        /// </summary>
        public void Disconnect(SocketError reason)
        {
            // Copied once so the receive thread clearing conn cannot null it between the check and
            // Close.
            SocketConnection c = conn;
            if (c != null)
                c.Close();
        }

        public void SendObjectToServer(object obj)
        {
            SocketConnection c = conn;
            if (c != null)
                c.Send(obj, 0);
        }

        public object SendObjectToServerWait(object obj)
        {
            return SendObjectToServerWait(obj, TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// Sends obj and returns the body of the reply to it, or null after wait.
        /// </summary>
        public object SendObjectToServerWait(object obj, TimeSpan wait)
        {
            SocketConnection c = conn;
            if (c == null)
                return null;

            // The lock is held across Send so the receive thread, which needs it to look up
            // replies, cannot handle the reply before its entry exists; Monitor.Wait releases the
            // lock while waiting.
            lock (replies)
            {
                int id = c.Send(obj, 0);
                replies[id] = null;
                DateTime end = DateTime.Now + wait;
                // Loops because PulseAll wakes every waiter on any reply: with a 5 s wait and
                // another id's reply at 1.2 s, this waits again for about 3800 ms. A reply whose
                // body is null leaves the entry null, so the wait runs to the deadline.
                while (replies[id] == null && DateTime.Now < end)
                    Monitor.Wait(replies, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds));

                object reply = replies[id];
                replies.Remove(id);
                return reply;
            }
        }
    }
}
