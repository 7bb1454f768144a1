using System.Collections.Generic;

namespace HIDLib
{
    public delegate void ReadAsyncCallbackDel(HIDDevice dev, byte[] data, object state);

    /// <summary>
    /// A configured model of button device, matched by vendor and product ID, and its buttons.
    /// </summary>
    public class HIDButtonDevice
    {
        public string Name;
        public int VendorId;
        public int ProductId;
        public byte[] ReadFeatureData;
        public List<HIDButtonConfig> ButtonList = new List<HIDButtonConfig>();

        public HIDButtonDevice(string name, int vendorId, int productId)
        {
            Name = name;
            VendorId = vendorId;
            ProductId = productId;
        }

        public void AddButton(HIDButtonConfig buttonConfig)
        {
            ButtonList.Add(buttonConfig);
        }
    }

    /// <summary>
    /// One button: the report byte it lives in, the mask for its bits, and the masked values
    /// that mean pressed and released.
    /// </summary>
    public class HIDButtonConfig
    {
        public string Name;
        public int ByteIdx;
        public int ByteMask;
        public int PressValue;
        public int ReleaseValue;

        public HIDButtonConfig(string name, int byteIdx, int byteMask, int pressValue, int releaseValue)
        {
            Name = name;
            ByteIdx = byteIdx;
            ByteMask = byteMask;
            PressValue = pressValue;
            ReleaseValue = releaseValue;
        }
    }

    /// <summary>
    /// The state of one button on one connected device.
    /// </summary>
    public class HIDButtonState
    {
        public string Path;
        public HIDButtonDevice Device;
        public HIDButtonConfig ButtonConfig;
        public HIDButtonStateEnum State = HIDButtonStateEnum.RELEASED;

        public HIDButtonState(string path, HIDButtonDevice device, HIDButtonConfig config)
        {
            Path = path;
            Device = device;
            ButtonConfig = config;
        }

        /// <summary>
        /// Reads the button from a report; returns true when its state changed.
        /// </summary>
        public bool UpdateState(byte[] report)
        {
            int value = report[ButtonConfig.ByteIdx] & ButtonConfig.ByteMask;
            HIDButtonStateEnum oldState = State;
            if (value == ButtonConfig.PressValue)
                State = HIDButtonStateEnum.PRESSED;
            else if (value == ButtonConfig.ReleaseValue)
                State = HIDButtonStateEnum.RELEASED;
            return State != oldState;
        }

        public override string ToString()
        {
            return State.ToString();
        }
    }
}
