// The library's start: a notifier that prints each device change. It plays the device's part
// through the WMI stand-in: each instance ID given is plugged in, then all are pulled out.
using System;
using System.Collections.Generic;
using System.Management;
using LibUsbDotNet;
using LibUsbDotNet.DeviceNotify;
using Microsoft.Win32;

namespace Example
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            WindowsManagementUSBDeviceNotifier notifier = new WindowsManagementUSBDeviceNotifier();
            notifier.OnDeviceNotify += (sender, e) => Console.WriteLine(e.Device == null
                ? e.EventType + ": an ID that cannot be parsed"
                : string.Format("{0}: VID {1:X4} PID {2:X4} serial {3}{4}", e.EventType, e.Device.IdVendor,
                    e.Device.IdProduct, e.Device.SerialNumber, e.Device.Location == null ? "" : " location " + e.Device.Location));

            List<ManagementObject> devices = new List<ManagementObject>();
            for (int i = 0; i < args.Length; i++)
            {
                // Windows writes the port a device sits on under its Enum key.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Enum\" + args[i]))
                {
                    key.SetValue("LocationInformation", string.Format("Port_#{0:D4}.Hub_#0001", i + 1));
                }
                devices.Add(ManagementStore.Put("Win32_PnPEntity", new Dictionary<string, object>
                {
                    { "DeviceId", args[i] },
                    { "ClassGuid", "{36fc9e60-c465-11cf-8056-444553540000}" }
                }));
            }
            foreach (ManagementObject device in devices)
            {
                ManagementStore.Remove(device);
            }
            notifier.Enabled = false;

            Console.WriteLine("WinUsbGuids: " + UsbConfig.GetSetting("WinUsbGuids"));
        }
    }
}
