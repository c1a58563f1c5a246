/*
 * Builds the device description carried by a WMI-based USB notification from a device ID, a class
 * GUID string, a name and an optional location. Create fills every property through ParseUsingBase
 * and returns null instead of throwing when any step fails.
 */
using System;
using LibUsbDotNet.Main;

namespace LibUsbDotNet.DeviceNotify.Info
{
    internal class ManagementObjectInfo : IUsbDeviceNotifyInfo
    {
        public static ManagementObjectInfo Create(string name, string deviceId, string guid, string location)
        {
            ManagementObjectInfo moi = new ManagementObjectInfo();

            // Any exception, such as a class GUID string that new Guid cannot parse, makes Create
            // return null, so callers must expect a null device.
            try
            {
                ParseUsingBase(name, deviceId, guid, ref moi);
                if (location != null)
                {
                    moi.Location = location;
                }
            }
            catch (Exception)
            {
                return null;
            }

            return moi;
        }

        private static void ParseUsingBase(string name, string deviceId, string guid, ref ManagementObjectInfo moi)
        {
            moi.ClassGuid = new Guid(guid);

            UsbSymbolicName symName = new UsbSymbolicName(deviceId);
            moi.SymbolicName = symName;
            moi.IdVendor = symName.Vid;
            moi.IdProduct = symName.Pid;
            try
            {
                // Takes the last backslash-separated segment as the serial, e.g.
                // "USB\VID_1234&PID_5678\ABC123" gives "ABC123"; if splitting throws, the serial
                // parsed by UsbSymbolicName is used instead.
                string[] li = deviceId.Split('\\');
                moi.SerialNumber = li[li.Length - 1];
            }
            catch (Exception)
            {
                moi.SerialNumber = symName.SerialNumber;
            }

            moi.Name = name;
        }
        protected ManagementObjectInfo() { }

        public Guid ClassGuid { get; private set; }

        public Int32 IdProduct { get; private set; }

        public Int32 IdVendor { get; private set; }

        public string Name { get; private set; }

        public string SerialNumber { get; private set; }

        public UsbSymbolicName SymbolicName { get; private set; }

        public string Location { get; private set; }
    }
}
