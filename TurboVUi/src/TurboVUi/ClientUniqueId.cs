/*
 * Picks a 64-bit client id once, at construction: from the MAC address first, then from a value
 * stored in the current user's registry, then at random. The MAC and random paths also write their
 * value to the registry, so a later run whose MAC lookup fails can reuse it. Zero means not found
 * at each step.
 */
using System;
using Microsoft.Win32;

namespace TurboVUi
{
    class ClientUniqueId
    {
        ulong iD = 0;

        public ulong Id
        {
            get
            {
                return iD;
            }
            private set
            {
                iD = value;
            }
        }

        public ClientUniqueId()
        {
            // try mac address
            Id = GetIdFromMac();

            // try registry
            if (Id == 0)
            {
                Id = GetRegVal();
            }

            // create random
            if (Id == 0)
            {
                Id = CreateRandomId();
            }

            // Note if all 3 fail we will create a unique id all the time
        }

        /// <summary>
        /// Any exception or a null settings object yields 0, letting the constructor fall through
        /// to the registry.
        /// </summary>
        ulong GetIdFromMac()
        {
            try
            {
                NetworkInfo settings = NetworkManagement.GetNetworkSettings(null);
                if (settings != null)
                {
                    ulong result = (ulong)settings.GetMACLong();

                    // if we got result then set registry
                    if (result != 0) SetRegVal(result);

                    return result;
                }
            }
            catch { }
            return 0;
        }

        ulong CreateRandomId()
        {
            byte[] buffer = new byte[8];
            // A fresh Random gives no repeatable value; only the registry copy keeps it across
            // runs.
            Random rand = new Random();
            rand.NextBytes(buffer);
            ulong result = BitConverter.ToUInt64(buffer, 0);

            SetRegVal(result);

            return result;
        }


        ulong GetRegVal()
        {
            try
            {
                using (RegistryKey hkcu = Registry.CurrentUser.OpenSubKey(@"Software\BraroRio\TurboVUi", false))
                {
                    // A missing key or value, a non-string value or unparsable text all throw and
                    // end as 0.
                    string val = (string)hkcu.GetValue("ClientUniqueId");
                    return ulong.Parse(val);
                }
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Opens the key for writing without creating it; any failure is ignored and the id still
        /// holds for this run.
        /// </summary>
        void SetRegVal(ulong id)
        {
            try
            {
                using (RegistryKey hkcu = Registry.CurrentUser.OpenSubKey(@"Software\BraroRio\TurboVUi", true))
                {
                    hkcu.SetValue("ClientUniqueId", id.ToString());
                }
            }
            catch { }
        }
    }
}
