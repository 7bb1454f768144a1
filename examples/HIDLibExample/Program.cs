using System;
using HIDLib;

namespace HIDLibExample
{
    /// <summary>
    /// Loads a button configuration, plugs in a stand-in pedal and presses its buttons.
    /// Usage: HIDLibExample.exe buttons.cfg
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            HIDButtonManager manager = new HIDButtonManager();
            if (!manager.LoadConfigFile(args[0]))
            {
                Console.WriteLine("Bad configuration file " + args[0]);
                return;
            }
            manager.OnButtonStateChange += ButtonStateChange;
            manager.Start();

            // Report layout of the configured pedal: report id, then one bit per button.
            HIDDevice pedal = HIDDevice.Connect(@"\\?\hid#vid_1234&pid_5678#1", 4660, 22136);
            // Not in the configuration, so not listed.
            HIDDevice.Connect(@"\\?\hid#vid_0001&pid_0002#1", 1, 2);
            foreach (HIDButtonDevice device in manager.GetAvailableDevices())
                Console.WriteLine("Available: " + device.Name);

            pedal.SendReport(new byte[] { 0, 0x02 });
            pedal.SendReport(new byte[] { 0, 0x06 });
            pedal.SendReport(new byte[] { 0, 0x00 });
            pedal.Disconnect();
        }

        static void ButtonStateChange(HIDButtonState state)
        {
            Console.WriteLine("Event: " + state.Device.Name + " " + state.ButtonConfig.Name + " " + state + " (" + state.Path + ")");
        }
    }
}
