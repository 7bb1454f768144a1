/*
 * Tracks button presses on configured HID devices and raises an event when a button changes.
 * Button devices are registered directly or loaded from a comma-separated text config, matched to
 * attached HID devices by vendor and product ID, and saved back in the same format. After Start,
 * each matching device that is added is opened and read asynchronously. Every read report is
 * checked against each button config of that device, using one state object per device path and
 * config. Each config line is matched against the devices registered at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace HIDLib
{
    public delegate void OnButtonStateChangeDel(HIDButtonState buttonState);

    public class HIDButtonManager
    {
        /// <summary>
        /// Raised once for every button whose state changed on a read, after the change is written
        /// to the console.
        /// </summary>
        public event OnButtonStateChangeDel OnButtonStateChange;

        /// <summary>
        /// When true, every received report is also printed to the console as space-separated
        /// decimal byte values.
        /// </summary>
        public bool Debug = false;

        private List<HIDButtonDevice> buttonDevices = new List<HIDButtonDevice>();
        private List<HIDButtonState> buttonStates = new List<HIDButtonState>();

        private int lastDeviceCount = 0;

        public HIDButtonManager()
        {            
        }



        /// <summary>
        /// Starts listening for device notifications
        /// </summary>
        public void Start()
        {
            HIDDevice.OnDeviceAdd += new OnDeviceAddDel(HIDDevice_OnDeviceAdd);
            HIDDevice.OnDeviceRemove += new OnDeviceRemoveDel(HIDDevice_OnDeviceRemove);
            HIDDevice.StartNotifications();
        }

        private void HIDDevice_OnDeviceAdd(HIDLib.HIDDevice dev)
        {
            HIDButtonDevice buttonDevice = GetButtonDeviceFromHidDevice(dev);
            if (buttonDevice != null)
            {
                dev.Open();
                // The matched button device is passed along with the callback, and
                // ReadAsync_Callback only acts when its object argument is a HIDButtonDevice.
                dev.ReadAsync(100, ReadAsync_Callback, buttonDevice, buttonDevice.ReadFeatureData);
            }
        }

        private void HIDDevice_OnDeviceRemove(HIDLib.HIDDevice dev)
        {
        }



        /// <summary>
        /// Evaluates each button config of the device against the report. UpdateState returning
        /// true is treated as a change, which is logged and forwarded to OnButtonStateChange.
        /// </summary>
        private void ReadAsync_Callback(HIDDevice dev, byte[] data, object obj)
        {
            if (Debug)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    Console.Write(data[i] + " ");
                }
                Console.WriteLine();
                Console.WriteLine();
            }

            if (obj is HIDButtonDevice)
            {
                HIDButtonDevice buttonDevice = obj as HIDButtonDevice;               

                foreach (HIDButtonConfig buttonConfig in buttonDevice.ButtonList)
                {
                    // State is kept per device path, so two identical devices plugged in at once
                    // keep separate press and release state for the same button config.
                    HIDButtonState buttonState = GetOrCreateHidButtonState(dev.DevicePathName, buttonDevice, buttonConfig);
                    if (buttonState.UpdateState(data))
                    {
                        Console.WriteLine(buttonConfig.Name + "    " + buttonState.ToString());
                        if (OnButtonStateChange != null)
                            OnButtonStateChange(buttonState);
                    }
                }
            }
        }




        /// <summary>
        /// Return an array of available button devices.
        /// </summary>
        /// <returns></returns>
        public HIDButtonDevice[] GetAvailableDevices()
        {
            List<HIDButtonDevice> availDevices = new List<HIDButtonDevice>();

            HIDDevice[] hidDevices = HIDDevice.GetHIDDevices();
            foreach (HIDDevice dev in hidDevices)
            {
                HIDButtonDevice buttonDevice = GetButtonDeviceFromHidDevice(dev);
                if (buttonDevice != null)
                {
                    if (!availDevices.Contains(buttonDevice))
                        availDevices.Add(buttonDevice);
                }
            }

            return availDevices.ToArray();
        }




        /// <summary>
        /// Saves the current device configuration list to the specified file
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public bool SaveConfigFile(string file)
        {
            try
            {
                string data = "";
                lock (buttonDevices)
                {
                    foreach (HIDButtonDevice device in buttonDevices)
                    {
                        data += string.Format("DEVICE,{0},{1},{2}" + Environment.NewLine, device.Name, device.VendorId, device.ProductId);
                        if (device.ReadFeatureData != null)
                        {
                            data += "READ_FEATURE";
                            foreach (byte b in device.ReadFeatureData)
                            {
                                data += "," + b;
                            }
                            data += Environment.NewLine;
                        }


                        foreach (HIDButtonConfig buttonConfig in device.ButtonList)
                        {
                            data += string.Format("BUTTON,{0},{1},{2},{3},{4}" + Environment.NewLine,
                                buttonConfig.Name, buttonConfig.ByteIdx, buttonConfig.ByteMask, buttonConfig.PressValue, buttonConfig.ReleaseValue
                                );
                        }


                    }
                }


                System.IO.File.WriteAllText(file, data);
                return true;

            }
            catch (Exception)
            {

            }

            return false;
        }


        public bool LoadConfigFile(string file)
        {
            string data = System.IO.File.ReadAllText(file);
            return LoadConfig(data);
        }

        /// <summary>
        /// Parses the SaveConfigFile format line by line. A BUTTON or READ_FEATURE line applies to
        /// the most recent DEVICE line, and such lines are ignored before the first DEVICE. Numeric
        /// fields that fail int.TryParse become 0. A line with too few fields, or a feature byte
        /// that byte.Parse rejects, such as "300", throws and returns false. Devices added before
        /// that line remain registered.
        /// </summary>
        public bool LoadConfig(string data)
        {
            try
            {
                HIDButtonDevice currentDevice = null;
                // Splitting on '\n' leaves a '\r' at the end of Windows line endings, and the Trim
                // below removes it.
                string[] lines = data.Split('\n');
                foreach (string line in lines)
                {
                    string l = line.Trim();
                    string[] args = l.Split(',');
                    if (args.Length < 1) continue;

                    if (args[0] == "DEVICE")
                    {
                        string _devName = args[1];
                        int _devVendorId = 0;
                        int.TryParse(args[2], out _devVendorId);
                        int _devProductId = 0;
                        int.TryParse(args[3], out _devProductId);

                        currentDevice = new HIDButtonDevice(_devName, _devVendorId, _devProductId);
                        AddHIDButtonDevice(currentDevice);
                    }
                    if (args[0] == "BUTTON" && currentDevice != null)
                    {
                        string _btnName = args[1];
                        int _btnByteIdx = 0;
                        int.TryParse(args[2], out _btnByteIdx);
                        int _btnMask = 0;
                        int.TryParse(args[3], out _btnMask);
                        int _btnPressVal = 0;
                        int.TryParse(args[4], out _btnPressVal);
                        int _btnReleaseVal = 0;
                        int.TryParse(args[5], out _btnReleaseVal);                        

                        HIDButtonConfig buttonConfig = new HIDButtonConfig(_btnName, _btnByteIdx, _btnMask, _btnPressVal, _btnReleaseVal);
                        currentDevice.AddButton(buttonConfig);

                    }
                    if (args[0] == "READ_FEATURE" && currentDevice != null)
                    {
                        byte[] bytes = new byte[args.Length - 1];
                        for (int idx = 0; idx < args.Length - 1; idx++)
                        {
                            bytes[idx] = byte.Parse(args[idx + 1]);
                        }
                        currentDevice.ReadFeatureData = bytes;
                    }


                }

                return true;
            }
            catch 
            {
            
            }

            return false;
        }


        /// <summary>
        /// Only affects devices matched from now on; states already created in buttonStates stay in
        /// place.
        /// </summary>
        public void ClearHIDButtonDevices()
        {
            lock (buttonDevices)
            {
                buttonDevices.Clear();
            }
        }

        /// <summary>
        /// Duplicates are decided by the list's Contains, so the type's equality determines whether
        /// a second identical device is rejected.
        /// </summary>
        public void AddHIDButtonDevice(HIDButtonDevice buttonDevice)
        {
            lock (buttonDevices)
            {
                if( !buttonDevices.Contains(buttonDevice) )
                    buttonDevices.Add(buttonDevice);
            }
        }


        /// <summary>
        /// Returns the first registered device whose vendor and product ID both match, or null if
        /// none does.
        /// </summary>
        private HIDButtonDevice GetButtonDeviceFromHidDevice(HIDDevice hidDevice)
        {
            lock (buttonDevices)
            {
                foreach (HIDButtonDevice buttonDevice in buttonDevices)
                {
                    if (buttonDevice.VendorId == hidDevice.DeviceAttributes.VendorID
                                        && buttonDevice.ProductId == hidDevice.DeviceAttributes.ProductID)
                    {
                        return buttonDevice;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Does a linear search for a state with the same path, device and config, and otherwise
        /// creates and stores one. The same triple therefore always yields the same state object.
        /// </summary>
        private HIDButtonState GetOrCreateHidButtonState(string path, HIDButtonDevice buttonDevice, HIDButtonConfig buttonConfig)
        {
            lock (buttonStates)
            {
                foreach (HIDButtonState buttonState in buttonStates)
                {
                    if(buttonState.Path == path 
                        && buttonState.Device == buttonDevice
                        && buttonState.ButtonConfig == buttonConfig
                        )
                    {
                        return buttonState;
                    }
                }

                HIDButtonState newButtonState = new HIDButtonState(path, buttonDevice, buttonConfig);
                buttonStates.Add(newButtonState);
                return newButtonState;
            }
        }



    }





}
