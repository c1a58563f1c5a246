using System;
using LibUsbDotNet.DeviceNotify.Info;

namespace LibUsbDotNet.DeviceNotify
{
    /// <summary>
    /// Event data for one device change; a derived class fills the fields.
    /// </summary>
    public abstract class DeviceNotifyEventArgs : EventArgs
    {
        protected EventType mEventType;
        protected DeviceType mDeviceType;
        protected IUsbDeviceNotifyInfo mDevice;
        protected object mObject;

        public EventType EventType
        {
            get { return mEventType; }
        }

        public DeviceType DeviceType
        {
            get { return mDeviceType; }
        }

        /// <summary>
        /// The device, or null when its ID could not be parsed.
        /// </summary>
        public IUsbDeviceNotifyInfo Device
        {
            get { return mDevice; }
        }

        public object Object
        {
            get { return mObject; }
        }
    }
}
