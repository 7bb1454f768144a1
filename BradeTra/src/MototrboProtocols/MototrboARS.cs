using System;
using AsyncSocket;
using System.Net;
using System.Net.Sockets;
using FileLogLib;


namespace MototrboProtocols
{
    public class RegistrationInformation
    {
        public UInt32 radioId;
        public DateTime LastSeen;
        public REGISTRATION_STATUS Status;
        public Int32 Priority = 0;
    }

    /// <summary>
    /// Listens for ARS messages on one UDP port, acknowledges registrations and raises availability
    /// events on the receive callback.
    /// </summary>
    public class MototrboARS : IDisposable
    {
        private const string ARS_LOG = "ARSLog";

        /// <summary>
        /// Occurs when a registration message arrives from the radio
        /// </summary>
        public event OnRadioAvailableDel OnRadioAvailable;
        /// <summary>
        /// Occurs when a deregistration message arrives from the radio
        /// </summary>
        public event OnRadioUnavailableDel OnRadioUnavailable;
        /// <summary>
        /// Sent to the radio as one byte in each registration ack. The setter clamps it to 0..127.
        /// </summary>
        private int refreshTime = 1; //the time to tell the radio next time with the refresh message

        /// <summary>
        /// The in seconds timeout for receiving a response to a query message before the radio becomes
        /// unavailable to receive messages.
        /// </summary>
        public Int32 UnregisterUserTimeout = 30;

        private Int32 m_Port;

        public Int32 Port
        {
            get { return m_Port; }
            private set { m_Port = value; }
        }

        private AsyncSocket.UDPAsyncSocket socket = null;
        public MototrboARS()
        {
        }

        ~MototrboARS()
        {
            Dispose();
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Disconnect();
        }

        /// <summary>
        /// Opens a socket to the radio
        /// </summary>
        public void Connect(string mototrboip, Int32 port)
        {
            // Closes any earlier socket and its handler before binding the port again, so repeated
            // Connect calls do not leak sockets.
            Disconnect();

            lock (this)
            {
                this.Port = port;

                socket = new AsyncSocket.UDPAsyncSocket(port);
                socket.OnReceiveData += new OnUDPAsyncSocketReceiveDataDel(socket_OnReceiveData);
            }
        }

        /// <summary>
        /// Closes a socket to the radio
        /// </summary>
        public void Disconnect()
        {
            lock (this)
            {
                if (socket != null)
                {
                    // Delegates compare by target and method, so this new instance removes the handler
                    // added in Connect.
                    socket.OnReceiveData -= new OnUDPAsyncSocketReceiveDataDel(socket_OnReceiveData);
                    socket.Dispose();
                    socket = null;
                }
            }
        }

        private void socket_OnReceiveData(UDPAsyncSocket asyncSocket, byte[] data, IPEndPoint remoteEndPoint, IPAddress interfaceIP)
        {
            // The radio id comes from the sender's last three octets, or 0 if the address cannot
            // be parsed.
            UInt32 radioId = MototrboNetworkConfig.GetRadioIdFromAddress(remoteEndPoint.Address);
            ARSProtocolMessage msg = new ARSProtocolMessage(data);

            // Size 0 means the data did not parse; such messages are dropped without an ack.
            if (msg.Size != 0)
            {
                if (msg.Header.Ctrl && msg.Header.PDU_Type == 0x00)
                {
                    // register message
                    Console.WriteLine("ARS Register: " + radioId);
                    FileLog.Debug(ARS_LOG, "ARS.Register: " + radioId);
                    // The ack is queued before the event is raised, so the radio gets its answer
                    // even if a handler blocks or throws.
                    SendRegAck(remoteEndPoint);
                    ChangeStatus(radioId, REGISTRATION_STATUS.AVAILABLE);
                }
                else if (msg.Header.Ctrl && msg.Header.PDU_Type == 0x01)
                {
                    Console.WriteLine("ARS Deregister: " + radioId);
                    FileLog.Debug(ARS_LOG, "ARS.Deregister: " + radioId);
                    // deregister message
                    SendRegAck(remoteEndPoint);
                    ChangeStatus(radioId, REGISTRATION_STATUS.UNAVAILABLE);
                }
                else if (msg.Header.Ctrl && msg.Header.PDU_Type == 0xF)
                {
                    // For PDU type 0xF a cleared Ack bit means success, matching the flag
                    // SendRegAck clears in its own reply.
                    bool success = msg.Header.Ack == false;
                    FileLog.Debug(ARS_LOG, "ARS.Ack: " + radioId + ",  " + success);
                    if (success)
                        ChangeStatus(radioId, REGISTRATION_STATUS.AVAILABLE);
                    else
                        ChangeStatus(radioId, REGISTRATION_STATUS.UNAVAILABLE);
                }
            }
        }

        /// <summary>
        /// Asks the target radio to send back a registration message and updates its current availability
        /// </summary>
        public void QueryRadioId(UInt32 radioId)
        {
            // Connect must have been called first. Any reply is handled in socket_OnReceiveData,
            // not returned here.
            ARSProtocolMessage msg = new ARSProtocolMessage();
            msg.Header.PDU_Type = 0x04;
            msg.Header.Ctrl = true;
            msg.Header.Pri = true;
            msg.Header.Ack = true;
            msg.Header.Ext = false;

            byte[] barr = msg.GetBytes();
            string radioIp = MototrboNetworkConfig.GetPrivateAddress(radioId);  // Currently, the structure of the ip address is identical to the radio id
            lock (this)
            {
                // The destination port is the same port this instance listens on.
                socket.SendAsync(barr, new IPEndPoint(IPAddress.Parse(radioIp), this.Port));
            }
        }

        private void ChangeStatus(UInt32 radioId, REGISTRATION_STATUS status)
        {
            if (status == REGISTRATION_STATUS.AVAILABLE)
            {
                if (OnRadioAvailable != null)
                    OnRadioAvailable(radioId);
            }
            else if (status == REGISTRATION_STATUS.UNAVAILABLE)
            {
                if (OnRadioUnavailable != null)
                    OnRadioUnavailable(radioId);
            }
        }

        /// <summary>
        /// Sends a mesasge in response to a registration/deregistration message from the radio
        /// </summary>
        /// <param name="endPoint"></param>
        private void SendRegAck(IPEndPoint endPoint)
        {
            ARSProtocolMessage msg = new ARSProtocolMessage();
            msg.Header.PDU_Type = 15;
            msg.Header.Ctrl = true;
            msg.Header.Pri = true;
            msg.Header.Ack = false;
            msg.Header.Ext = true;
            // The refresh time goes out as a single extension byte, which is why the setter limits
            // it to 127.
            msg.ExtHeaders.Add((Byte)refreshTime);

            byte[] barr = msg.GetBytes();
            lock (this)
            {
                // A Disconnect during the receive callback leaves no socket: the ack is dropped.
                if (socket != null)
                    socket.SendAsync(barr, endPoint);
            }
        }

        /// <summary>
        /// Gets or sets the refresh time - the time to tell the radio next time with the refresh message
        /// </summary>
        public Int32 RefreshTime
        {
            get { return this.refreshTime; }
            set
            {
                if (value < 0)
                    value = 0;
                if (value > 127)
                    value = 127;
                this.refreshTime = value;
            }
        }
    }
}
