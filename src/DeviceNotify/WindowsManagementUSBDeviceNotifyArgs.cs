/*
 * Packages a WMI device change as notification arguments, holding the event type and a
 * ManagementObjectInfo built from the supplied values.
 */
using LibUsbDotNet.DeviceNotify.Info;

namespace LibUsbDotNet.DeviceNotify
{
    public class WindowsManagementUSBDeviceNotifyArgs : DeviceNotifyEventArgs
    {
        internal WindowsManagementUSBDeviceNotifyArgs(string name, string deviceId, string guid, string location, EventType eventType)
        {
            mEventType = eventType;

            mDeviceType = DeviceType.DeviceInterface;

            if (mDeviceType == DeviceType.DeviceInterface)
            {
                // mDevice and mObject hold the same instance, which is null when Create fails.
                mDevice = ManagementObjectInfo.Create(name, deviceId, guid, location);
                mObject = mDevice;
            }
        }
    }
}
