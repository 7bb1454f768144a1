// Stand-in for the operating system's USB HID stack and the devices on it: Connect/Disconnect play
// a device being plugged in and out, SendReport plays the device sending an input report.
using System.Collections.Generic;

namespace HIDLib
{
    public class HIDDeviceAttributes
    {
        public int VendorID;
        public int ProductID;
    }

    public class HIDDevice
    {
        public static event OnDeviceAddDel OnDeviceAdd;
        public static event OnDeviceRemoveDel OnDeviceRemove;

        private static List<HIDDevice> devices = new List<HIDDevice>();

        public string DevicePathName;
        public HIDDeviceAttributes DeviceAttributes = new HIDDeviceAttributes();

        private ReadAsyncCallbackDel readCallback;
        private object readState;

        public static void StartNotifications()
        {
            // Devices already plugged in are reported as arrivals, as the operating system does;
            // later arrivals and removals are raised by Connect and Disconnect.
            foreach (HIDDevice dev in GetHIDDevices())
            {
                if (OnDeviceAdd != null)
                    OnDeviceAdd(dev);
            }
        }

        public static HIDDevice[] GetHIDDevices()
        {
            lock (devices)
            {
                return devices.ToArray();
            }
        }

        public static HIDDevice Connect(string path, int vendorId, int productId)
        {
            HIDDevice dev = new HIDDevice();
            dev.DevicePathName = path;
            dev.DeviceAttributes.VendorID = vendorId;
            dev.DeviceAttributes.ProductID = productId;
            lock (devices)
            {
                devices.Add(dev);
            }
            if (OnDeviceAdd != null)
                OnDeviceAdd(dev);
            return dev;
        }

        public void Disconnect()
        {
            lock (devices)
            {
                devices.Remove(this);
            }
            if (OnDeviceRemove != null)
                OnDeviceRemove(this);
        }

        public void Open()
        {
        }

        /// <summary>
        /// Every later report is passed to the callback with the given state.
        /// </summary>
        public void ReadAsync(int timeout, ReadAsyncCallbackDel callback, object state, byte[] featureData)
        {
            readCallback = callback;
            readState = state;
        }

        public void SendReport(byte[] report)
        {
            if (readCallback != null)
                readCallback(this, report, readState);
        }
    }
}
