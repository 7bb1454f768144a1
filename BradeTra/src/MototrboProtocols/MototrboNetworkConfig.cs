using System;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;

namespace MototrboProtocols
{
    public class MototrboNetworkConfig
    {
        private const Int32 DefaultRetryTimeMs = 375;

        /// <summary>
        /// Shared by every caller and 0 until SetRadioNetworkParams accepts a value. Before that,
        /// addresses are built with a first octet of 0.
        /// </summary>
        private static int CAINetwork = 0;
        private static int CAIGroupNetwork = 0;

        /// <summary>
        /// Set the CAI NetworkID and the Group NetworkID for the device in the
        /// starup parameters.
        /// </summary>
        /// <param name="caiNetwork"></param>
        /// <param name="caiGroupNetwork"></param>
        /// <returns></returns>
        public static bool SetRadioNetworkParams(IPAddress radioIp, Int32 caiNetwork, Int32 caiGroupNetwork)
        {
            bool valid = true;

            // CAI network 1..126. Group network 225..239 lies inside the IPv4 multicast
            // first-octet range.
            if (caiNetwork >= 1 && caiNetwork <= 126)
            {
                CAINetwork = caiNetwork;
                AddRouteToTable(caiNetwork.ToString() + ".0.0.0", "255.0.0.0", radioIp.ToString());
            }
            else
            {
                valid = false;
            }

            if (caiGroupNetwork >= 225 && caiGroupNetwork <= 239)
            {
                CAIGroupNetwork = caiGroupNetwork;
                AddRouteToTable(caiGroupNetwork.ToString() + ".0.0.0", "255.0.0.0", radioIp.ToString());
            }
            else
            {
                valid = false;
            }

            return valid;
        }


        /// <summary>
        /// Returns a radio id from the ip address 4 byte format, of from 0-0,34,46 to 0-0,34,47
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static UInt32 GetRadioIdFromAddress(IPAddress address)
        {
            try
            {
                string[] s = address.ToString().Split('.');
                UInt32 nS = 0;
                for (int i = 0; i < 3; i++)
                {
                    nS += Convert.ToUInt32(s[3-i]) * Convert.ToUInt32(Math.Pow(256, i));
                }
                return nS;
            }
            catch
            {
                return 0;
            }
        }

        public static IPAddress GetPrivateIPAddress(UInt32 radioID)
        {
            string sIP = GetPrivateAddress(radioID);
            return IPAddress.Parse(sIP);
        }


        /// <summary>
        /// Returns the dotted decimal notation of the radio address
        /// </summary>
        /// <param name="radioId"></param>
        /// <returns></returns>
        public static string GetPrivateAddress(UInt32 radioId)
        {
            // For example, CAINetwork 12 and radioId 8750 give 12*2^24 + 8750, which is
            // 12.0.34.46. A radioId of 2^24 or more spills into the first octet.
            UInt32 dwNetworkBO = (UInt32)IPAddress.HostToNetworkOrder(CAINetwork * 0x00000100 * 0x00010000 + (Int32)radioId);
            IPAddress ad = new IPAddress(dwNetworkBO);
            return ad.ToString();
        }


        /// <summary>
        /// Converts the group ip address from a byte format to a dotted decimal format
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public static string GetGroupAddress(Int32 groupId)
        {
            // With 225..239 the product exceeds Int32.MaxValue and wraps in the default unchecked
            // context. The cast to UInt32 keeps the bits, so group 225 with groupId 1 gives
            // 225.0.0.1.
            UInt32 dwNetworkBO = (UInt32)IPAddress.HostToNetworkOrder(0x00010000 * 0x00000100 * CAIGroupNetwork + groupId);
            IPAddress ad = new IPAddress(dwNetworkBO);
            return ad.ToString();
        }

        /// <summary>
        /// windows only add route to routing table
        /// This is windows specific way to add a real route to the machines routing table if possible
        /// Since the radios are on ad-hoc networks they can't talk together by default on a network. However
        /// by setting a static route in the routing table on the host machine it is possible to force windows
        /// machines to route packets correctly to the radios on these ad-hoc networks.
        /// 
        /// However, in some cases you can set these manually if you need to get this working on a non-windows
        /// machine. Just have to do the following :
        /// Set the CAI network as &lt;number&gt;.0.0.0 with subnet mask of /8 and route it through the radio 
        /// ip address.
        /// Set the CAI group networkr &lt;number&gt;.0.0.0 with subnet mask /8 and route it through the radio
        /// ip address.
        /// On starup of the program run the route script above in the background/
        /// 
        /// </summary>
        /// <param name="network"></param>
        /// <param name="destinationIp"></param>
        private static void AddRouteToTable(String network, String mask, String destinationIp)
        {
            // The old route for the network is deleted first so a route from an earlier run with
            // another gateway is replaced. Each command is waited for, but its success is not
            // reported.
            using (Process delete = Process.Start("route", "DELETE " + network))
                delete.WaitForExit();
            using (Process add = Process.Start("route", "ADD " + network + " MASK " + mask + " " + destinationIp))
                add.WaitForExit();
        }

        public static IPAddress GetLocalInterfaceFromRadioIp(IPAddress radioIp)
        {
            byte[] ip = radioIp.GetAddressBytes();
            ip[ip.Length - 1]++;
            return new IPAddress(ip);
        }

        public static IPAddress GetRadioIpFromLocalInterface(IPAddress localIp)
        {
            byte[] ip = localIp.GetAddressBytes();
            // Inverse of GetLocalInterfaceFromRadioIp; a last octet of 0 wraps to 255.
            ip[ip.Length - 1]--;
            return new IPAddress(ip);
        }

        /// <summary>
        /// Gets the approximate flight time of a packet of a certain length.
        /// </summary>
        /// <param name="dataLen"></param>
        /// <returns></returns>
        private static TimeSpan MessageFlightTime(Int32 dataLen)
        {
            const Int32 NetRate = 16;
            const Int32 TimePerRetry = 60;
            const Int32 MsgOverhead = 8;

            // Each 16-byte block plus 8 overhead slots costs 60 ms. For example, 40 bytes gives (3
            // + 8) * 60 = 660 ms.
            Int32 Flight = (Int32)(Math.Ceiling((Double)dataLen / NetRate) + MsgOverhead);
            return new TimeSpan(0, 0, 0, 0, Flight * TimePerRetry);
        }

        /// <summary>
        /// Gets the retry rate that should be used for a certain length packet
        /// </summary>
        /// <param name="dataMsgLen"></param>
        /// <param name="ackMsgLen"></param>
        /// <returns></returns>
        public static TimeSpan RetryRate(Int32 dataMsgLen, Int32 ackMsgLen)
        {
            Int32 XCMP2_RetryInterval = 60;

            const Int32 MaxLinkLayerRetry = 3;
            const Int32 MsgDemodTime = 1500;
            const double Fudge = 60.0;

            TimeSpan datFlight = MessageFlightTime(dataMsgLen);
            TimeSpan ackFlight = MessageFlightTime(ackMsgLen);

            // Three link-layer tries of both data and ack, plus fixed waits. For example, data 40
            // and ack 10 give 3*660 + 3*540 + 1500 + 60 + 60 = 5220 ms.
            double retryTime = MaxLinkLayerRetry * datFlight.TotalMilliseconds + MaxLinkLayerRetry * ackFlight.TotalMilliseconds +
                MsgDemodTime + XCMP2_RetryInterval + Fudge;

            return new TimeSpan(0, 0, 0, 0, (Int32)retryTime);

        }
    }
}
