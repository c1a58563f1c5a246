/*
 * Reports USB device arrivals and removals by watching WMI device-change events and comparing
 * snapshots of the USB device IDs present. Enabling takes a first snapshot with GetPnPEntities and
 * starts the watcher. After that, every event causes a fresh scan, which
 * GenericWatcher_EventArrived diffs against the stored set under genericLock. Each added or
 * missing ID goes through OnDeviceChange, which builds a WindowsManagementUSBDeviceNotifyArgs and
 * raises OnDeviceNotify.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using LibUsbDotNet.DeviceNotify.Info;
using LibUsbDotNet.Main;
using Microsoft.Win32;
using System.Management;

namespace LibUsbDotNet.DeviceNotify
{
    public class WindowsManagementUSBDeviceNotifier : IDeviceNotifier
    {
        #region Fields

        private static readonly Guid GUID_DEVCLASS_USB = new Guid("{36fc9e60-c465-11cf-8056-444553540000}");
        private static ManagementScope CIMv2 = new ManagementScope(@"root\CIMV2");
        private ManagementEventWatcher genericWatcher = new ManagementEventWatcher (CIMv2, new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2 OR EventType = 3"));

        private bool mEnabled;

        #endregion Fields

        #region Constructors

        public WindowsManagementUSBDeviceNotifier()
        {
            // mEnabled starts false, so this assignment is not skipped: it takes the first
            // snapshot and starts the watcher during construction.
            Enabled = true;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Not attached; only GenericWatcher_EventArrived is subscribed.
        /// </summary>
        private void DeleteWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            if (!mEnabled)
            {
                return;
            }
            ManagementBaseObject mbo = (ManagementBaseObject)e.NewEvent["TargetInstance"];

            if (mbo == null || mbo["ClassGuid"] == null || mbo["DeviceId"] == null)
                return;

            OnDeviceChange(mbo["DeviceId"] as string, EventType.DeviceRemoveComplete);
        }

        private void InsertWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            if (!mEnabled)
            {
                return;
            }
            ManagementBaseObject mbo = (ManagementBaseObject)e.NewEvent["TargetInstance"];

            if (mbo == null || mbo["ClassGuid"] == null || mbo["DeviceId"] == null)
                return;

            OnDeviceChange(mbo["DeviceId"] as string, EventType.DeviceArrival);
        }

        #endregion Methods

        #region Properties

        public bool Enabled
        {
            get
            {
                return mEnabled;
            }
            set
            {
                if (mEnabled == value)
                {
                    return;
                }

                // The flag is set before the watcher calls; if any of them throws, the catch
                // leaves Enabled false whichever way it was being switched.
                mEnabled = value;

                try
                {
                    if (value)
                    {
                        lock (genericLock)
                        {
                            // The snapshot is taken only on the first enabling; after disabling
                            // and re-enabling, the old set is kept, so changes made while disabled
                            // are reported at the next event.
                            if (pnpEntityList == null)
                                pnpEntityList = GetPnPEntities();
                        }
                        genericEventHandler = new EventArrivedEventHandler(GenericWatcher_EventArrived);

                        genericWatcher.EventArrived += genericEventHandler;
                        genericWatcher.Start();
                    }
                    else
                    {
                        // The watcher is kept, so setting Enabled to true again subscribes and
                        // starts it anew.
                        genericWatcher.EventArrived -= genericEventHandler;
                        genericWatcher.Stop();
                    }
                }
                catch (Exception)
                {
                    mEnabled = false;
                }
            }
        }

        #endregion Properties

        private HashSet<string> pnpEntityList;

        private HashSet<string> GetPnPEntities()
        {
            // Selects devices with the same class GUID as GUID_DEVCLASS_USB; the loop then keeps
            // only IDs beginning with "USB", compared case-sensitively.
            const string str = @"SELECT deviceId FROM Win32_PnPEntity WHERE ClassGuid=""{36fc9e60-c465-11cf-8056-444553540000}""";

            HashSet<string> DeviceList = new HashSet<string>();
            using (var mos = new ManagementObjectSearcher(CIMv2, new WqlObjectQuery(str)))
            using (ManagementObjectCollection moc = mos.Get())
            {
                foreach (ManagementObject mo in moc)
                {
                    if (mo.Properties["DeviceId"].Value.ToString().StartsWith("USB"))
                    {
                        DeviceList.Add(mo.Properties["DeviceId"].Value.ToString());
                    }
                }
            }
            return DeviceList;
        }
        private void TestCollection(PropertyDataCollection pdc)
        {
            foreach (PropertyData pd in pdc)
            {
                Console.WriteLine(pd.Name + " [" + pd.Type.ToString() + "]: " + pd.Value);
            }
        }

        private EventArrivedEventHandler genericEventHandler;
        private object genericLock = new object();
        /// <summary>
        /// Runs on the WMI watcher's thread for each change event and ignores the event's payload.
        /// Example: a stored set {A, B} and a new scan {B, C} report C as an arrival and A as a
        /// removal, and then {B, C} becomes the stored set.
        /// </summary>
        private void GenericWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                // The lock serialises overlapping events with each other and with the first
                // snapshot in Enabled; subscribers are called while it is held.
                lock (genericLock)
                {
                    HashSet<string> newPnP = GetPnPEntities();

                    HashSet<string> arrived = new HashSet<string>(newPnP);
                    arrived.ExceptWith(pnpEntityList);

                    HashSet<string> removed = new HashSet<string>(pnpEntityList);
                    removed.ExceptWith(newPnP);

                    if (arrived.Count > 0)
                    {
                        foreach (var s in arrived)
                        {
                            OnDeviceChange(s, EventType.DeviceArrival);

                        }
                    }

                    if (removed.Count > 0)
                    {
                        foreach (var s in removed)
                        {
                            OnDeviceChange(s, EventType.DeviceRemoveComplete);

                        }
                    }

                    // The stored set is replaced only after all notifications; if the scan throws,
                    // the catch below keeps the old set, so the next event diffs against it again.
                    pnpEntityList = newPnP;
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex);
            }
        }

        #region Events

        /// <summary>
        /// Disables the notifier on finalization, which unsubscribes the handler and stops the
        /// watcher.
        /// </summary>
        ~WindowsManagementUSBDeviceNotifier()
        {
            Enabled = false;
        }

        /// <summary>
        /// Looks in the registry first, returning the LocationInformation value of the device's
        /// key, and falls back to WMI only when that value is absent.
        /// </summary>
        private string GetLocation(string deviceId)
        {
            string location = null;

            using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\" + deviceId))
            {
                if (key != null)
                {
                    location = key.GetValue("LocationInformation") as string;
                }
            }
            if (location != null) return location;

            // Backslashes and quotes are escaped for the WQL string literal, e.g. USB\VID_1234
            // becomes USB\\VID_1234; only the first matching driver's Location is returned, or
            // null when nothing matches.
            string str = String.Format(@"SELECT * FROM Win32_PnPSignedDriver WHERE DeviceId=""{0}""", deviceId.Replace(@"\", @"\\").Replace("\"", "\\\""));
            using (var mos = new ManagementObjectSearcher (CIMv2, new WqlObjectQuery(str)))
            using (ManagementObjectCollection moc = mos.Get())
            {
                foreach (ManagementObject mo in moc)
                {
                    return mo.Properties["Location"].Value as string;
                }
            }
            return null;
        }
        private void OnDeviceChange(string deviceId, EventType eventType)
        {
            // Copying the delegate first keeps a subscriber removed on another thread from making
            // the null check and the call see different values.
            var localHandler = OnDeviceNotify;

            try

            {
                // Every notification carries the fixed name and the USB class GUID, and removals
                // pass a null location without any registry or WMI lookup. Exceptions are written
                // to the console, so one failing device does not stop the remaining notifications
                // in the caller's loop.
                DeviceNotifyEventArgs e = new WindowsManagementUSBDeviceNotifyArgs
                    ("USB Printing Support", deviceId, GUID_DEVCLASS_USB.ToString(),
                    eventType == EventType.DeviceRemoveComplete? null:GetLocation(deviceId),
                    eventType);
                if (e != null && localHandler != null)
                    localHandler(this, e);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        public event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify;

        #endregion Events
    }
}
