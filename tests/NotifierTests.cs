/*
 * Drives the notifier through the in-process store: each test plugs or pulls Win32_PnPEntity
 * instances and checks the events its handler collected. Plug records each instance it puts, and
 * m_keys each registry key written, so that Dispose can pull and delete them, since the store
 * outlives the test and leftovers would reach later tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using LibUsbDotNet.DeviceNotify;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The WMI stand-in keeps one store a process, so these tests share one class and run one at a time.
    /// </summary>
    public class NotifierTests : IDisposable
    {
        private const string UsbClass = "{36fc9e60-c465-11cf-8056-444553540000}";
        private const string EnumKey = @"SYSTEM\CurrentControlSet\Enum\";

        private readonly List<ManagementObject> m_plugged = new List<ManagementObject>();
        private readonly List<string> m_keys = new List<string>();
        private readonly List<DeviceNotifyEventArgs> m_events = new List<DeviceNotifyEventArgs>();
        private WindowsManagementUSBDeviceNotifier m_notifier;

        private void Listen()
        {
            m_notifier = new WindowsManagementUSBDeviceNotifier();
            m_notifier.OnDeviceNotify += (sender, e) => m_events.Add(e);
        }

        private ManagementObject Plug(string deviceId, string classGuid = UsbClass)
        {
            ManagementObject device = ManagementStore.Put("Win32_PnPEntity",
                new Dictionary<string, object> { { "DeviceId", deviceId }, { "ClassGuid", classGuid } });
            m_plugged.Add(device);
            return device;
        }

        public void Dispose()
        {
            // Switched off first; the last test shows that a disabled notifier reports nothing, so
            // the removals below are not collected.
            m_notifier.Enabled = false;
            m_plugged.ForEach(ManagementStore.Remove);
            // The false argument makes a key that is already gone no error.
            m_keys.ForEach(key => Registry.LocalMachine.DeleteSubKeyTree(key, false));
        }

        [Fact]
        public void DevicesPluggedInArriveWithTheirDetails()
        {
            // Plugged before Listen, so it is not one of the events expected below.
            Plug(@"USB\VID_1111&PID_0001\BEFORE");
            Listen();
            // Another class GUID here and an ID starting with HID next are both expected to be
            // left out.
            Plug(@"USB\VID_1111&PID_0002\OTHERCLASS", "{745a17a0-74d3-11d0-b6fe-00a0c90f57da}");
            Plug(@"HID\VID_1111&PID_0003\NOTUSB");

            m_keys.Add(EnumKey + @"USB\VID_046D&PID_C52B\ABC1");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(m_keys[0]))
            {
                key.SetValue("LocationInformation", "Port_#0001.Hub_#0002");
            }
            Plug(@"USB\VID_046D&PID_C52B\ABC1");
            // Not a Win32_PnPEntity, so the store raises no event for it; the test expects DRV2's
            // Location to come from this instance's Location property.
            m_plugged.Add(ManagementStore.Put("Win32_PnPSignedDriver", new Dictionary<string, object>
                { { "DeviceId", @"USB\VID_0781&PID_5581\DRV2" }, { "Location", "Port_#0003.Hub_#0001" } }));
            Plug(@"USB\VID_0781&PID_5581\DRV2");

            // Two events: ABC1 and DRV2, in the order they were plugged.
            Assert.Equal(2, m_events.Count);
            Assert.All(m_events, e => Assert.Equal(EventType.DeviceArrival, e.EventType));
            Assert.All(m_events, e => Assert.Equal(new Guid(UsbClass), e.Device.ClassGuid));
            Assert.All(m_events, e => Assert.Equal("USB Printing Support", e.Device.Name));
            // ABC1's Location is the LocationInformation value written under its Enum key above.
            Assert.Equal(new object[] { 0x046D, 0xC52B, "ABC1", "Port_#0001.Hub_#0002" },
                new object[] { m_events[0].Device.IdVendor, m_events[0].Device.IdProduct, m_events[0].Device.SerialNumber, m_events[0].Device.Location });
            Assert.Equal(new object[] { 0x0781, 0x5581, "DRV2", "Port_#0003.Hub_#0001" },
                new object[] { m_events[1].Device.IdVendor, m_events[1].Device.IdProduct, m_events[1].Device.SerialNumber, m_events[1].Device.Location });
        }

        [Fact]
        public void DevicePulledOutIsReportedRemovedWithoutLocation()
        {
            ManagementObject device = Plug(@"USB\VID_1234&PID_5678\GONE");
            Plug(@"USB\VID_1234&PID_5678\STAYS");
            Listen();

            ManagementStore.Remove(device);

            DeviceNotifyEventArgs e = Assert.Single(m_events);
            Assert.Equal(EventType.DeviceRemoveComplete, e.EventType);
            Assert.Equal("GONE", e.Device.SerialNumber);
            // Neither an Enum key nor a Win32_PnPSignedDriver instance was written for GONE.
            Assert.Null(e.Device.Location);
        }

        [Fact]
        public void IdThatCannotBeParsedComesWithDeviceNull()
        {
            Listen();

            // The ID holds no VID_ and PID_, so UsbSymbolicName would throw FormatException; the
            // arrival is still expected, with Device null.
            Plug(@"USB\ROOT_HUB30\4&1");

            DeviceNotifyEventArgs e = Assert.Single(m_events);
            Assert.Equal(EventType.DeviceArrival, e.EventType);
            Assert.Null(e.Device);
        }

        [Fact]
        public void EnabledAgainAfterDisablingResumesTheEvents()
        {
            Listen();
            m_notifier.Enabled = false;
            Plug(@"USB\VID_1234&PID_0001\WHILEOFF");
            Assert.Empty(m_events);

            m_notifier.Enabled = true;
            Plug(@"USB\VID_1234&PID_0002\AFTER");

            Assert.True(m_notifier.Enabled);
            // WHILEOFF, plugged while the notifier was off, is expected once it is on again;
            // sorting the serials keeps the check free of the order the two events came in.
            Assert.Equal(new[] { "AFTER", "WHILEOFF" }, m_events.ConvertAll(e => e.Device.SerialNumber).OrderBy(serial => serial));
        }
    }
}
