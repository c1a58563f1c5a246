using System;

namespace LibUsbDotNet.DeviceNotify
{
    /// <summary>
    /// Raises OnDeviceNotify when a device is plugged in or pulled out, while Enabled is true.
    /// </summary>
    public interface IDeviceNotifier
    {
        bool Enabled { get; set; }

        event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify;
    }
}
