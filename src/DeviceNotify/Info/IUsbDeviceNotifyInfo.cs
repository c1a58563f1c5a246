using System;
using LibUsbDotNet.Main;

namespace LibUsbDotNet.DeviceNotify.Info
{
    /// <summary>
    /// The device that a change event tells of.
    /// </summary>
    public interface IUsbDeviceNotifyInfo
    {
        Guid ClassGuid { get; }

        Int32 IdVendor { get; }

        Int32 IdProduct { get; }

        string Name { get; }

        string SerialNumber { get; }

        UsbSymbolicName SymbolicName { get; }

        string Location { get; }
    }
}
