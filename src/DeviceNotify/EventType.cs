/*
 * The two changes reported: a device arriving, or its removal being complete.
 */
namespace LibUsbDotNet.DeviceNotify
{
    public enum EventType
    {
        DeviceArrival,
        DeviceRemoveComplete
    }
}
