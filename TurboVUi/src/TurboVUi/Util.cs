using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Formatters.Binary;

namespace TurboVUi
{
    public static class RegisterTypes
    {
        /// <summary>
        /// The gateway connection serializes messages with BinaryFormatter, which finds every
        /// [Serializable] type by itself: there is nothing to register.
        /// </summary>
        public static void Init()
        {
        }
    }

    public static class DataUtil
    {
        public static byte[] Serialize(object obj)
        {
            MemoryStream ms = new MemoryStream();
            new BinaryFormatter().Serialize(ms, obj);
            return ms.ToArray();
        }

        public static object Deserialize(byte[] data)
        {
            return new BinaryFormatter().Deserialize(new MemoryStream(data));
        }

        public static byte[] Compress(byte[] data)
        {
            MemoryStream ms = new MemoryStream();
            using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress))
                gz.Write(data, 0, data.Length);
            return ms.ToArray();
        }

        public static byte[] Decompress(byte[] data)
        {
            MemoryStream ms = new MemoryStream();
            using (GZipStream gz = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
                gz.CopyTo(ms);
            return ms.ToArray();
        }
    }

    public class NetworkInfo
    {
        /// <summary>
        /// 12 hex digits, no separators.
        /// </summary>
        public string MACAddress;

        public long GetMACLong()
        {
            return System.Convert.ToInt64(MACAddress, 16);
        }
    }

    public static class NetworkManagement
    {
        /// <summary>
        /// The named interface, or with null the first active interface that is not loopback;
        /// null when there is none.
        /// </summary>
        public static NetworkInfo GetNetworkSettings(string interfaceName)
        {
            NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                n.OperationalStatus == OperationalStatus.Up &&
                n.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                (interfaceName == null || n.Name == interfaceName));
            return nic == null ? null : new NetworkInfo { MACAddress = nic.GetPhysicalAddress().ToString() };
        }
    }
}
