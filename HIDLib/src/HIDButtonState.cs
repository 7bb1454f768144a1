/*
 * Declares the button state values and the device add/remove callback signatures.
 */
namespace HIDLib
{
    public enum HIDButtonStateEnum
    {
        PRESSED = 0,
        RELEASED = 1

    }

    public delegate void OnDeviceAddDel(HIDDevice dev);
    public delegate void OnDeviceRemoveDel(HIDDevice dev);
}
