using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace AsyncSocket
{
    public delegate void OnUDPAsyncSocketReceiveDataDel(UDPAsyncSocket s, byte[] data, IPEndPoint remote, IPAddress interfaceIP);

    /// <summary>
    /// A UDP socket bound to one port on all interfaces. Each datagram is handed to OnReceiveData on
    /// the receive thread. Mono has no ReceiveMessageFrom, so interfaceIP is the socket's own bound
    /// address (0.0.0.0), not the interface the datagram arrived on.
    /// </summary>
    public class UDPAsyncSocket : IDisposable
    {
        public event OnUDPAsyncSocketReceiveDataDel OnReceiveData;

        private UdpClient client;

        public UDPAsyncSocket(int port)
        {
            client = new UdpClient(port);
            Thread t = new Thread(ReceiveLoop);
            t.IsBackground = true;
            t.Start();
        }

        private void ReceiveLoop()
        {
            IPAddress local = ((IPEndPoint)client.Client.LocalEndPoint).Address;
            try
            {
                while (true)
                {
                    IPEndPoint remote = null;
                    byte[] data = client.Receive(ref remote);
                    if (OnReceiveData != null)
                        OnReceiveData(this, data, remote, local);
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void SendAsync(byte[] data, IPEndPoint ep)
        {
            client.SendAsync(data, data.Length, ep);
        }

        public void Dispose()
        {
            client.Close();
        }
    }
}
